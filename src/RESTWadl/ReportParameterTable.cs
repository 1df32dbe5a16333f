/*
 * Builds the editing UI for a WadlFilter. Each visible group gets one tab, holding a four-column
 * TableLayoutPanel with a title label, operator label, value editor and restore-default button per
 * visible parameter. The editor is picked by the parameter's DefType and built by per-type control
 * classes, and lookup editors receive the caller's click handler. Every control is scaled by the
 * panel's DPI factor before placement. YearMonthControl is the year-and-month picker used for
 * gYearMonth parameters.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using RestExcelAddIn.RESTXsd;
using RestExcelAddIn.RESTConn;
using EventHandler = System.EventHandler;

namespace RestExcelAddIn.RESTWadl
{
    #region Control extensions

    /// <summary>
    /// Control factory methods.
    /// </summary>
    static class PanelExtensionMethods
    {
        public static void GeneratePropsTable(this TabControl tabctrl, WadlFilter filter, EventHandler click)

        {
            // The tab control is hidden and its layout suspended while tabs are replaced. Both are
            // undone in finally, even if building a tab throws.
            tabctrl.Hide();
            tabctrl.SuspendLayout();
            tabctrl.TabPages.Clear();
            try {
                filter.ForEachGroup((name, group) => {
                    if (!group.Visible)
                        return;

                    TabPage tbpage;
                    if (string.IsNullOrEmpty(name))
                        tbpage = new TabPage(Strings.ReportParameters);
                    else
                        tbpage = new TabPage(name);
                    TableLayoutPanel tblpanel = new TableLayoutPanel() {
                        Parent = tbpage,
                        AutoScroll = true,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Padding = new Padding(3, 3, 3, 3),
                        Dock = DockStyle.Fill
                    };
                    tblpanel.GeneratePropsTable(group, click);
                    tabctrl.TabPages.Add(tbpage);
                });
                // A filter with no visible groups still gets one empty ReportParameters tab, so
                // the control is never left without pages.
                if (tabctrl.TabPages.Count == 0) {
                    var tbpage = new TabPage(Strings.ReportParameters);
                    tabctrl.TabPages.Add(tbpage);
                }
            } finally {
                tabctrl.ResumeLayout();
                tabctrl.Show();
            }
        }

        public static void GeneratePropsTable(this TableLayoutPanel panel, WadlGroup group, EventHandler click)
        {
            // Clears prior controls and styles so the panel can be rebuilt for another group.
            // RowCount is then set to every parameter, hidden ones included, so a parameter's row
            // index equals its position in the group.
            panel.Controls.Clear();
            panel.AutoScroll = true;
            panel.ColumnStyles.Clear();
            panel.RowStyles.Clear();

            // Chaque colonne a une format;
            panel.ColumnCount = 4;

            // Chaque rangée boucle sur les paramètres dans le filtre
            panel.RowCount = group.Count;

            // Reused for every cell and assigned in each column case before it is placed.
            Control c = null;
            ToolTip btnToolTip = new ToolTip();

            var factor = panel.ScalingFactor();

            // D'abord les colonnes
            for (int column = 0; column < panel.ColumnCount; column++) {
                // Chaque colonne a une taille
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

                // Cells are filled column by column: every row of column 0, then column 1, and so
                // on. Row styles are added only on the first pass.
                for (int row = 0; row < panel.RowCount; row++) {
                    WadlFilterParam param = group[row];

                    if (!param.Visible)
                        continue;

                    if (column == 0) {
                        // Chaque rangée a une taille
                        panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    }

                    try {
                        switch (column) {
                            case 0: // WadlFilterParam Title
                                c = new Label {
                                    AutoSize = true,
                                    Anchor = AnchorStyles.Left,
                                    Padding = new Padding(4, 0, 0, 0)
                                };
                                c.Text = param.Title;
                                break;
                            case 1: // WadlFilterParam Operator
                                c = new Label {
                                    AutoSize = true,
                                    Anchor = AnchorStyles.Left,
                                    MaximumSize = new Size(70, 100),
                                };
                                // MaximumSize caps this label at 70 pixels wide before scaling, so
                                // long operator captions wrap.
                                c.Text = JalvodexTypes.FILTER_OPER_TEXTS[param.Operator];
                                c.Anchor = AnchorStyles.Left;
                                break;
                            case 2: // WadlFilterParam Values
                                // String and unlisted types fall back to text boxes. Integers use
                                // a drop-down when options exist. Lookup editors require a lookup
                                // definition and receive the click handler.
                                switch (param.DefType) {
                                    case XsdDefType.@string:
                                        c = TextControl.GetParamControl(param); // text box(es)
                                        break;
                                    case XsdDefType.integer:
                                        if (param.HasOptions) {
                                            c = DropDownControl.GetParamControl(param); // combobox
                                        } else {
                                            c = IntegerControl.GetParamControl(param); // numeric textbox
                                        }

                                        break;
                                    case XsdDefType.@double:
                                        c = DoubleControl.GetParamControl(param); // double textbox
                                        break;
                                    case XsdDefType.dateTime:
                                        c = DateControl.GetParamControl(param); // datetimepicker
                                        break;
                                    case XsdDefType.date:
                                        c = DateControl.GetParamControl(param); // datepicker
                                        break;
                                    case XsdDefType.gYearMonth:
                                        c = YearMonthControl.GetParamControl(param); // montthpicker
                                        break;
                                    case XsdDefType.ForeignKeyStructure:
                                        if (!param.HasLookup)
                                            throw new Exception("ForeignKeyStructure without lookup");
                                        c = LookupControl.GetParamControl(param, click);
                                        break;
                                    case XsdDefType.InterimDateStructure: // interimdate
                                        c = InterimDateControl.GetParamControl(param);
                                        break;
                                    case XsdDefType.boolean: // dropdown "one of":
                                        c = BooleanControl.GetParamControl(param);
                                        break;
                                    default:
                                        c = TextControl.GetParamControl(param); // Default: text box
                                        break;
                                }

                                c.Anchor = AnchorStyles.Left;
                                break;
                            case 3: // WadlFilterParam Default
                                c = new Button {
                                    Anchor = AnchorStyles.Left,
                                    Size = new Size(23, 28),
                                    Image = Properties.Resources.Refresh_16x16,
                                    Tag = param
                                };
                                // The button carries its parameter in Tag, so this handler
                                // restores the default of whichever parameter's button was
                                // clicked.
                                c.Click += (s, e) => { ((WadlFilterParam)((Button)s).Tag).RestoreValue(); };
                                btnToolTip.SetToolTip(c, Strings.UseDefaultValue);
                                break;
                        }

                        if (c != null) {
                            // Sizes above are in 96-DPI pixels. Scaling by the factor, for example
                            // 1.5 at 144 DPI, keeps them proportional on high-DPI screens.
                            c.Scale(factor);
                            panel.Controls.Add(c, column, row);
                        }
                    } catch (Exception ex) {
                        // A cell whose control fails is logged, reported in a message box and
                        // filled with an error image, so the rest of the table still builds.
                        SimpleLogger.SimpleLog.Log(ex, true);
                        MessageBox.Show(ex.Message);
                        var pi = new PictureBox {
                            Image = Properties.Resources.ResourceManager.GetObject("PropError") as Bitmap,
                            Anchor = AnchorStyles.Left
                        };
                        panel.Controls.Add(pi, column, row);
                    }
                }
            }

            // One extra auto-sized row is appended after the parameter rows.
            panel.RowCount++;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        }

        /// <summary>
        /// Calculate scaling factor.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static SizeF ScalingFactor(this Control control)
        {
            // A null control yields a factor of 1 on both axes.
            if (control == null) return new SizeF(1, 1);

            using (var g = control.CreateGraphics()) {
                // Divides the DPI by the 96-DPI baseline, so 120 DPI gives 1.25.
                return new SizeF(g.DpiX / 96, g.DpiY / 96);
            }
        }
    }
    #endregion

    #region Component extensions

    /// <summary>
    /// The empty designer category keeps the designer from opening this class as a designable
    /// component.
    /// </summary>
    [DesignerCategory("")]
    class YearMonthControl : DateTimePicker
    {
        /// <summary>
        /// Shows only the year and abbreviated month, joined by the culture's date separator, with
        /// an up-down spinner instead of a calendar. MinimumSize fixes the height, and changed is
        /// raised on every value change.
        /// </summary>
        private YearMonthControl(Control parent, int top, Size size, EventHandler changed)
        {
            Parent = parent;
            Format = DateTimePickerFormat.Custom;
            string dateSeparator = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
            CustomFormat = "yyyy" + dateSeparator + "MMM";
            ShowUpDown = true;
            Size = size;
            MinimumSize = new Size(0, size.Height);
            Top = top;
            ValueChanged += changed;
        }

        private static YearMonthControl GetInstance(Control parent, int top, Size size, EventHandler changed)
        {
            return new YearMonthControl(parent, top, size, changed);
        }

        /// <summary>
        /// The setter expects a DateTime value, and the getter converts the picker's value through
        /// param.ToXml. Both are passed, with the GetInstance factory and an 80 by 24 size, to
        /// BetweenControl.GetControl.
        /// </summary>
        public static Control GetParamControl(WadlFilterParam param)
        {
            var size = new Size(80, 24);
            SetCtrlValue SetValue = (ctrl, value) => { ((DateTimePicker)ctrl).Value = (DateTime)value; };
            GetCtrlValue GetValue = ctrl => { return param.ToXml(((DateTimePicker)ctrl).Value); };
            return BetweenControl.GetControl(param, GetInstance, size, SetValue, GetValue);
        }
    }
    #endregion
}
