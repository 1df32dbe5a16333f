/*
 * Shows filter parameters in an owner-drawn tree. GeneratePropsTree fills a ReportNode with one
 * group node per visible WadlGroup and one parameter node per visible WadlFilterParam, turning
 * each parameter's between values into display strings. Draw then renders parameter nodes as
 * title, operator and value(s), using fonts and brushes from a shared NodePalette. Other node
 * types are left to the TreeView's default drawing. The tree under a root node is built once,
 * guarded by IsGenerated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RestExcelAddIn.RESTXsd;
using SimpleLogger;

namespace RestExcelAddIn.RESTWadl
{
    /// <summary>
    /// Owns three style variants of one prototype font and five solid brushes for node drawing. The
    /// creator must call Dispose, which releases all eight objects.
    /// </summary>
    public class NodePalette : IDisposable
    {
        public Font RegularFont { get; }
        public Font BoldFont { get; }
        public Font ItalicFont { get; }
        public Brush BlackBrush { get; }
        public Brush BlueBrush { get; }
        public Brush GrayBrush { get; }
        public Brush GreenBrush { get; }
        public Brush RedBrush { get; }

        public NodePalette(Font prototype)
        {
            // Each font is a new object built from the prototype with another style, so disposing
            // the palette leaves the prototype itself untouched.
            RegularFont = new Font(prototype, FontStyle.Regular);
            BoldFont = new Font(prototype, FontStyle.Bold);
            ItalicFont = new Font(prototype, FontStyle.Italic);
            BlackBrush = new SolidBrush(Color.Black);
            BlueBrush = new SolidBrush(Color.Blue);
            GrayBrush = new SolidBrush(Color.Gray);
            GreenBrush = new SolidBrush(Color.FromArgb(0xff, 0x00, 0x61, 0x53));
            RedBrush = new SolidBrush(Color.FromArgb(0xff, 0x9c, 0x00, 0x06));
        }

        public void Dispose()
        {
            RegularFont.Dispose();
            BoldFont.Dispose();
            ItalicFont.Dispose();
            BlackBrush.Dispose();
            BlueBrush.Dispose();
            GrayBrush.Dispose();
            GreenBrush.Dispose();
            RedBrush.Dispose();
        }
    }

    public class ReportNode : TreeNode
    {
        private const int space = 4;
        /// <summary>
        /// Shared format passed to MeasureString when advancing the drawing position.
        /// </summary>
        private static StringFormat sf = StringFormat.GenericDefault;

        private ReportNodeType type;
        public ReportNodeType Type { get { return type; } }

        /// <summary>
        /// The one image index serves as both the normal and the selected image.
        /// </summary>
        public ReportNode(ReportNodeType type, string text, int imageIndex) : base(text, imageIndex, imageIndex)
        {
            this.type = type;
        }

        public ReportNode(ReportNodeType type, int imageIndex) : this(type, "", imageIndex) { }

        /// <summary>
        /// Without an explicit index, the enum value of type is used as the image index, so each
        /// node type shows the image at its own enum position.
        /// </summary>
        public ReportNode(ReportNodeType type, string text = "") : this(type, text, (int) type) { }

        public bool IsGenerated { get; set; }
        public string Title { get; set; }
        public int Operator { get; set; }
        /// <summary>
        /// Holds one display string per bound. The second is used only with the between operator. A
        /// null entry means no value and is drawn as a placeholder.
        /// </summary>
        public string[] Value { get; set; } = new string[2];

        /// <summary>
        /// Return the Height and Width of the given text based on the specified font.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        public static SizeF MeasureDisplayStringWidth(Graphics g, string text, Font font)
        {
            // Measures the region covered by all characters of text, laid out in a 1000 by 1000
            // box at the origin, and returns its size.
            var format = new StringFormat();
            var rect = new RectangleF(0, 0, 1000, 1000);
            var ranges = new CharacterRange[] { new CharacterRange(0, text.Length) };
            format.SetMeasurableCharacterRanges(ranges);
            var region = g.MeasureCharacterRanges(text, font, rect, format)[0];
            rect = region.GetBounds(g);
            region.Dispose();
            format.Dispose();
            rect.X += 1; // padding to the right
            return rect.Size;
        }

        private PointF DrawString(string s, Font font, Brush brush, PointF pt, Graphics g, NodePalette p)
        {
            // Draws at pt and returns pt moved right by the measured width, so consecutive calls
            // lay pieces out in a row. Callers add the space gap between pieces.
            g.DrawString(s, font, brush, pt);
            var size = g.MeasureString(s, font, pt, sf);
            pt.X += size.Width;
            return pt;
        }

        private void DrawParam(DrawTreeNodeEventArgs e, NodePalette p, Brush brush)
        {
            var pt = DrawString(Title, p.RegularFont, p.BlackBrush, e.Bounds.Location, e.Graphics, p);
            pt.X += space;

            // FILTER_OPER_TEXTS is indexed by the operator value. A null entry is drawn as an
            // empty string, still followed by the gap.
            var oper = JalvodexTypes.FILTER_OPER_TEXTS[Operator];
            if (oper == null) oper = "";
            pt = DrawString(oper, p.BoldFont, p.BlackBrush, pt, e.Graphics, p);
            pt.X += space;

            // A missing value is drawn as the italic gray ParamEmpty text instead of in the node's
            // brush.
            if (Value[0] != null)
                pt = DrawString(Value[0], p.RegularFont, brush, pt, e.Graphics, p);
            else
                pt = DrawString(Strings.ParamEmpty, p.ItalicFont, p.GrayBrush, pt, e.Graphics, p);

            // Only the between operator draws the "and" text and a second value from Value[1].
            if (Operator == (int)TFilterOperator.foBetween) {
                pt.X += space;
                pt = DrawString(Strings.ParamAnd, p.BoldFont, p.BlackBrush, pt, e.Graphics, p);
                pt.X += space;
                if (Value[1] != null)
                    pt = DrawString(Value[1], p.RegularFont, brush, pt, e.Graphics, p);
                else
                    pt = DrawString(Strings.ParamEmpty, p.ItalicFont, p.GrayBrush, pt, e.Graphics, p);
            }
        }

        public void Draw(DrawTreeNodeEventArgs e, NodePalette p)
        {
            // The node type selects the value brush: blue for read-only, green for editable and
            // red for required parameters. Any other type, such as a group, sets DrawDefault so
            // the TreeView draws it itself.
            switch (type) {
                case ReportNodeType.ParamReadOnly:
                    DrawParam(e, p, p.BlueBrush);
                    break;
                case ReportNodeType.ParamEdit:
                    DrawParam(e, p, p.GreenBrush);
                    break;
                case ReportNodeType.ParamRequired:
                    DrawParam(e, p, p.RedBrush);
                    break;
                default:
                    e.DrawDefault = true;
                    break;
            }
        }
    }

    static class NodeExtensionMethods
    {
        /// <summary>
        /// These values are read from the current culture once, when the class is first used, so a
        /// later culture change is not picked up.
        /// </summary>
        static string DateSeparator = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
        static string ShortDatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        static string ShortTimePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

        public static void GeneratePropsTree(this ReportNode node, WadlFilter filter)
        {
            // The subtree is built only once. IsGenerated is set in the finally block, so a build
            // that threw is not retried on the next call either.
            if (node.IsGenerated) return;

            // Layout is suspended around clearing and refilling the child nodes and resumed in
            // finally. The node must already belong to a TreeView.
            node.TreeView.SuspendLayout();
            node.Nodes.Clear();
            try {
                filter.ForEachGroup((name, group) => {
                    if (!group.Visible)
                        return;

                    ReportNode gn = new ReportNode(ReportNodeType.Group);
                    // A group with no name gets the generic ReportParameters caption.
                    if (string.IsNullOrEmpty(name))
                        gn.Text = Strings.ReportParameters;
                    else
                        gn.Text = name;
                    node.Nodes.Add(gn);
                    GeneratePropsTree(gn, group);
                });
            } finally {
                node.IsGenerated = true;
                node.TreeView.ResumeLayout();
            }
        }

        public static void GeneratePropsTree(this ReportNode node, WadlGroup group)
        {
            node.Nodes.Clear();
            // Each parameter is handled in its own try block. A failing one is logged, shown in a
            // message box and skipped, while the rest are still added.
            for (int i = 0; i < group.Count; i++) {
                try {
                    WadlFilterParam param = group[i];

                    if (!param.Visible)
                        continue;

                    object[] between = param.BetweenAsObject;
                    string[] val = new string[2];
                    // Converts the lower bound, and the upper bound only for the between operator.
                    // For other operators the loop breaks after j = 0 and val[1] stays null.
                    for (int j = 0; j < 2; j++) {
                        if (between[j] != null)
                            switch (param.DefType) {
                                case XsdDefType.@string:
                                    val[j] = (string)between[j];
                                    break;
                                case XsdDefType.integer:
                                    if (param.HasOptions) {
                                        // With an option list, the stored integer is shown as the
                                        // title of the matching option.
                                        val[j] = param.FindOptionByValue(((int)between[j]).ToString()).title;
                                    } else
                                        val[j] = ((int)between[j]).ToString();
                                    break;
                                case XsdDefType.@double:
                                    val[j] = ((double)between[j]).ToString();
                                    break;
                                case XsdDefType.dateTime:
                                    val[j] = ((DateTime)between[j]).ToString(ShortDatePattern + " " + ShortTimePattern);
                                    break;
                                case XsdDefType.date:
                                    val[j] = ((DateTime)between[j]).ToString(ShortDatePattern);
                                    break;
                                case XsdDefType.gYearMonth:
                                    val[j] = ((DateTime)between[j]).ToString("yyyy" + DateSeparator + "MMM");
                                    break;
                                case XsdDefType.ForeignKeyStructure:
                                    if (!param.HasLookup)
                                        throw new Exception("ForeignKeyStructure without lookup");
                                    var fkhref = (XsdHref)between[j];
                                    var empty = fkhref.IsEmpty();
                                    var title = fkhref.Title;
                                    // An href that is set but has no title is shown as its id in
                                    // parentheses, such as "(42)", and is logged as a warning.
                                    if (!empty && !fkhref.HasTitle) {
                                        title = "(" + fkhref.id + ")";
                                        SimpleLog.Warning("<global:default><href>" + fkhref.HRef + "</href></global:default><href> without title", true);
                                    }
                                    // An empty title, as for an empty href, maps to null, which
                                    // drawing shows as the empty placeholder. Any other title is
                                    // wrapped in angle brackets.
                                    if (string.IsNullOrEmpty(title))
                                        val[j] = null;
                                    else
                                        val[j] = "<" + title + ">";
                                    break;
                                case XsdDefType.InterimDateStructure:
                                    var dt = (XsdInterimDate)between[j];
                                    var sdate = dt.Date.ToString(ShortDatePattern) ?? "";
                                    // A positive interim appends "BP" and a two-digit number after
                                    // a dot, adding the dot only if the date text lacks one, so
                                    // interim 3 adds ".BP03".
                                    if (dt.Interim > 0) {
                                        if (!sdate.EndsWith("."))
                                            sdate += ".";
                                        val[j] = sdate + string.Format("BP{0:D2}", dt.Interim);
                                    } else
                                        val[j] = sdate;
                                    break;
                                case XsdDefType.boolean:
                                    val[j] = ((bool)between[j]) ? Strings.Yes : Strings.No;
                                    break;
                                default:
                                    val[j] = between[j].ToString();
                                    break;
                            }
                        else
                            val[j] = null;
                        if (param.Operator != (int)TFilterOperator.foBetween)
                            break;
                    }
                    // Only required or editable nodes are built here, so the read-only node type
                    // never comes from this method.
                    ReportNode pn = new ReportNode(param.Required ? ReportNodeType.ParamRequired : ReportNodeType.ParamEdit);
                    pn.Title = param.Title;
                    pn.Operator = param.Operator;
                    pn.Value = val;
                    node.Nodes.Add(pn);
                } catch (Exception ex) {
                    SimpleLog.Log(ex, true);
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
