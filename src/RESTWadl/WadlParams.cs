/*
 * Builds WinForms editors for the parameters of a WADL filter, and holds the parameter and filter
 * model those editors read and write. Each control class has a GetParamControl method that creates
 * its control and binds it to a WadlFilterParam through delegate callbacks. After that, the
 * parameter's Value, LookupHref and LookupTitle go through the control; a parameter with no bound
 * control falls back to its parsed defaults. The change events of every control end up in
 * WadlFilter.DoFilterChanged, which raises the filter's single OnFilterChanged action. WadlFilter
 * keeps its parameters both in a flat list and in lists grouped by group name.
 */
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTXsd;
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace RestExcelAddIn.RESTWadl
{
    #region UI Controls

    [System.ComponentModel.DesignerCategory("")]
    class DateControl : DateTimePicker
    {
        /// <summary>
        /// The picker's minimum date marks "no value". The library handler is attached before the
        /// caller's changed handler, so it has already switched between blank and short display
        /// when the caller is notified.
        /// </summary>
        DateControl(Control parent, int top, Size size, EventHandler changed)
        {
            Parent = parent;
            this.Format = DateTimePickerFormat.Short;
            this.Size = size;
            this.Top = top;
            this.MinDate = DateTime.MinValue;
            this.ValueChanged += DoValueChanged;
            this.ValueChanged += changed;
            this.KeyDown += DoKeyDown;
            this.DropDown += DoDropDown;
        }


        /// <summary>
        /// Opening the calendar on an empty picker first sets the current date, so the calendar has
        /// a real date to show. It then takes focus and sends Alt+Down so the drop-down opens on
        /// that date.
        /// </summary>
        private void DoDropDown(object sender, EventArgs e)
        {
            if (Value == MinDate)
            {
                Value = DateTime.Now;
                Select();
                SendKeys.Send("%{DOWN}");
            }
        }

        /// <summary>
        /// At the minimum date, a one-space custom format makes the field look blank. Any other
        /// date goes back to the short date format.
        /// </summary>
        private void DoValueChanged(object sender, EventArgs e)
        {
            if (Value != MinDate)
            {
                CustomFormat = null;
                Format = DateTimePickerFormat.Short;
            }
            else
            {
                Value = MinDate;
                CustomFormat = " ";
                Format = DateTimePickerFormat.Custom;
            }
        }

        /// <summary>
        /// The Delete key clears the date by setting it back to the minimum date and showing a
        /// blank field. Setting e.Handled stops the picker from also handling the key in its own
        /// way.
        /// </summary>
        private void DoKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                e.Handled = true;
                Value = MinDate;
                CustomFormat = " ";
                Format = DateTimePickerFormat.Custom;
            }
        }

        static DateControl GetInstance(Control parent, int top, Size size, EventHandler changed)
        {
            return new DateControl(parent, top, size, changed);
        }

        /// <summary>
        /// The setter turns null into the minimum date, so the control shows empty. The getter
        /// turns the minimum date into "" and any other date into the parameter type's XML text.
        /// BetweenControl.GetControl receives these two delegates together with the GetInstance
        /// factory.
        /// </summary>
        public static Control GetParamControl(WadlFilterParam param)
        {
            Size size = new Size(100, 21);
            SetCtrlValue setctrlvalue = delegate (Control ctrl, object value)
            {
                if (value == null)
                {
                    ((DateTimePicker)ctrl).Value = ((DateTimePicker)ctrl).MinDate;
                }
                else
                {
                    ((DateTimePicker)ctrl).Value = (DateTime)value;

                }
            };
            GetCtrlValue getctrlvalue = delegate (Control ctrl)
            {
                DateTimePicker c = (DateTimePicker)ctrl;

                return c.Value == c.MinDate ? "" : param.ToXml(c.Value);
            };
            return BetweenControl.GetControl(param, GetInstance, size, setctrlvalue, getctrlvalue);
        }
    }

    [System.ComponentModel.DesignerCategory("")]
    public class DropDownControl : ComboBox
    {
        /// <summary>
        /// Items show their title and store their value, matching the property names of
        /// WadlFilterOption. A fresh BindingContext gives this combo its own current position, so
        /// its selection is not shared with other controls bound to the same Options list.
        /// </summary>
        protected DropDownControl(Control parent, int top, Size size, EventHandler changed)
        {
            this.Parent = parent;
            this.Size = size;
            this.Top = top;
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.BindingContext = new BindingContext();
            this.DisplayMember = "title";
            this.ValueMember = "value";
            this.IntegralHeight = false;
            this.MaxDropDownItems = 20;
            this.SelectedValueChanged += changed;
        }

        /// <summary>
        /// Returns the pixel width of the longest option title, measured with the combo's font
        /// through TextRenderer. Every item must be a WadlFilterOption, or the cast throws.
        /// </summary>
        static int MaxDropDownWidth(ComboBox combo)
        {
            int maxWidth = 0, temp = 0;
            foreach (var obj in combo.Items)
            {
                temp = TextRenderer.MeasureText(((WadlFilterOption)obj).title, combo.Font).Width;
                if (temp > maxWidth)
                {
                    maxWidth = temp;
                }
            }
            return maxWidth;
        }
        /// <summary>
        /// Runs on each drop-down. It only ever widens the list, to the widest title plus a
        /// scrollbar width when there are more than MaxDropDownItems (20) items. For example, with
        /// 25 items, titles of 80 and 150 pixels and a 17-pixel scrollbar, a list 121 pixels wide
        /// becomes 167.
        /// </summary>
        static void AdjustWidthComboBox(object sender, EventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            int width = combo.DropDownWidth;
            Graphics g = combo.CreateGraphics();
            Font font = combo.Font;
            int vertScrollBarWidth =
                (combo.Items.Count > combo.MaxDropDownItems)
                ? SystemInformation.VerticalScrollBarWidth : 0;

            int newWidth;
            foreach (WadlFilterOption s in combo.Items)
            {
                newWidth = (int)g.MeasureString(s.title, font).Width
                         + vertScrollBarWidth;
                if (width < newWidth)
                {
                    width = newWidth;
                }
            }
            g.Dispose();
            combo.DropDownWidth = width;
        }

        static DropDownControl GetInstance(Control parent, int top, Size size, EventHandler changed)
        {
            return new DropDownControl(parent, top, size, changed);
        }

        /// <summary>
        /// OnSetParamValue must be assigned before param.Value = param.Default, because the Value
        /// setter does nothing when no callback is bound. OnGetParamValue is bound afterwards, so
        /// until then reading Value still returns Default.
        /// </summary>
        public static Control GetParamControl(WadlFilterParam param)
        {
            Size size = new Size(121, 21);
            DropDownControl control = GetInstance(null, 0, size, param.OnFilterChanged);
            control.DropDown += AdjustWidthComboBox;

            control.DataSource = param.Options;
            param.OnSetParamValue = delegate (string s)
            {
                // A value that matches no option's value exactly (ordinal comparison), including
                // null, falls back to the first item in the list.
                WadlFilterOption option = param.FindOptionByValue(s);
                if (option != null)
                {
                    control.SelectedItem = option;
                }
                else
                {
                    control.SelectedItem = control.Items[0];
                }
            };
            param.Value = param.Default;
            param.OnGetParamValue = delegate ()
            {
                return (string)control.SelectedValue;
            };
            return control;
        }

    }

    [System.ComponentModel.DesignerCategory("")]
    class InterimDateControl : TableLayoutPanel
    {
        readonly DateTimePicker dateTime;
        readonly NumericUpDown numericUpDown;

        /// <summary>
        /// The control is a one-row table. The date picker fills the stretching left column and a
        /// 40-pixel number box sits in the auto-sized right column, so the picker gets the given
        /// width minus 40.
        /// </summary>
        InterimDateControl(Control parent, int top, Size size, EventHandler changed)
        {
            var dateTimeWidth = size.Width - 40;

            Parent = parent;
            Size = size;
            Top = top;
            MinimumSize = size;

            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.AutoSize = true;
            ColumnCount = 2;
            RowCount = 1;
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            RowStyles.Add(new RowStyle(SizeType.AutoSize));

            Padding = new Padding(0);
            Margin = new Padding(0);

            dateTime = new DateTimePicker
            {
                Parent = this,
                Format = DateTimePickerFormat.Short,
                Size = new Size(dateTimeWidth, size.Height),
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
            };

            dateTime.ValueChanged += DoDateValueChanged;
            dateTime.ValueChanged += changed;
            dateTime.KeyDown += DoDatePickerKeyDown;
            dateTime.DropDown += DoDatePickerDropDown;

            // The number box takes 0 to 99. It gets no parent here; Controls.Add places it in
            // column 1 of the table. Its changes also go to the caller's changed handler.
            numericUpDown = new NumericUpDown
            {
                TextAlign = HorizontalAlignment.Right,
                Size = new Size(40, size.Height),
                Minimum = 0,
                Maximum = 99,
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
            };
            numericUpDown.ValueChanged += changed;

            Controls.Add(dateTime, 0, 0);
            Controls.Add(numericUpDown, 1, 0);
        }

        /// <summary>
        /// Same empty-date behaviour as DateControl: opening an empty picker fills in the current
        /// date and reopens the calendar with Alt+Down.
        /// </summary>
        private void DoDatePickerDropDown(object sender, EventArgs e)
        {
            if (dateTime.Value == dateTime.MinDate)
            {
                dateTime.Value = DateTime.Now;
                dateTime.Select();
                SendKeys.Send("%{DOWN}");
            }
        }

        private void DoDatePickerKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                e.Handled = true;
                dateTime.Value = dateTime.MinDate;
                dateTime.CustomFormat = " ";
                dateTime.Format = DateTimePickerFormat.Custom;
            }
        }

        /// <summary>
        /// The getter always builds a new XsdInterimDate from the picker's date and the number,
        /// even when the picker is empty. The setter treats null, or a date equal to
        /// DateTime.MinValue, as empty and clears both parts.
        /// </summary>
        public XsdInterimDate Value
        {
            get
            {
                return new XsdInterimDate(dateTime.Value, (int)numericUpDown.Value);
            }
            set
            {
                if (value == null || value.Date == DateTime.MinValue)
                {
                    dateTime.Value = dateTime.MinDate;
                    numericUpDown.Value = 0;
                }
                else
                {
                    dateTime.Value = value.Date;
                    numericUpDown.Value = value.Interim;
                }
            }
        }

        static InterimDateControl GetInstance(Control parent, int top, Size size, EventHandler changed)
        {
            return new InterimDateControl(parent, top, size, changed);
        }

        /// <summary>
        /// The setter casts the incoming object to XsdInterimDate. The getter returns that value's
        /// WADL text, built from the current date and number.
        /// </summary>
        public static Control GetParamControl(WadlFilterParam param)
        {
            Size size = new Size(144, 23);
            SetCtrlValue setctrlvalue = delegate (Control ctrl, object value)
            {
                ((InterimDateControl)ctrl).Value = (XsdInterimDate)value;
            };
            GetCtrlValue getctrlvalue = delegate (Control ctrl)
            {
                return ((InterimDateControl)ctrl).Value.GetWadlData();
            };
            return BetweenControl.GetControl(param, GetInstance, size, setctrlvalue, getctrlvalue);
        }

        /// <summary>
        /// The number box is enabled only when the chosen date is the last day of its month.
        /// Example: 29 Feb 2024 gives DaysInMonth 29, so it is enabled; 28 Feb 2024 disables it and
        /// resets it to 0. An empty date blanks the display and also disables and zeroes the number
        /// box.
        /// </summary>
        private void DoDateValueChanged(object sender, EventArgs e)
        {
            if (dateTime.Value != dateTime.MinDate)
            {
                dateTime.CustomFormat = null;
                dateTime.Format = DateTimePickerFormat.Short;
                var date = dateTime.Value;
                var days = DateTime.DaysInMonth(date.Year, date.Month);
                numericUpDown.Enabled = date.Day == days;
                if (!numericUpDown.Enabled)
                    numericUpDown.Value = 0;
            }
            else
            {
                dateTime.Value = dateTime.MinDate;
                dateTime.CustomFormat = " ";
                dateTime.Format = DateTimePickerFormat.Custom;
                numericUpDown.Enabled = false;
                numericUpDown.Value = 0;
            }
        }
    }

    /// <summary>
    /// A read-only text box shows the lookup title, and its Tag holds the actual parameter value
    /// string. The "..." button opens the lookup through a click handler supplied by the caller.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    class LookupControl : TableLayoutPanel
    {
        protected TextBox textBox;
        protected Button lookupBtn;
        protected XsdHref Href;

        protected LookupControl(Control parent, int top, Size size)
        {
            Parent = parent;
            Size = size;
            Top = top;
            MinimumSize = size;

            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.AutoSize = true;
            ColumnCount = 2;
            RowCount = 1;
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            RowStyles.Add(new RowStyle(SizeType.AutoSize));

            Padding = new Padding(0);
            Margin = new Padding(0);


            lookupBtn = new Button
            {
                Text = "...",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
            };

            textBox = new TextBox()
            {
                TextAlign = HorizontalAlignment.Left,
                ReadOnly = true,
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
            };

            Controls.Add(textBox, 0, 0);
            Controls.Add(lookupBtn, 1, 0);
        }

        static LookupControl GetInstance(Control parent, int top, Size size)
        {
            return new LookupControl(parent, top, size);
        }

        /// <summary>
        /// The button's Tag carries the parameter, so the shared click handler can tell which
        /// parameter to look up. Idx(0) also sets the parameter's default slot index to 0. Without
        /// a default href the text box stays empty.
        /// </summary>
        public static Control GetParamControl(WadlFilterParam param, EventHandler click)
        {
            Size size = new Size(155, 26);
            LookupControl control = GetInstance(null, 0, size);
            XsdHref h = param.Idx(0).DefaultAsHref;
            bool isempty = h?.IsEmpty() ?? true;
            string title = h?.Title;
            // A default href that has content but no title shows its id in parentheses, and a
            // warning is logged.
            if (!isempty && !h.HasTitle)
            {
                title = "(" + h.id + ")";
                SimpleLog.Warning($"<global:default><href>{h.HRef}</href></global:default><href> without title", true);
            }
            control.textBox.Text = title;
            control.textBox.Tag = param.Default;
            control.lookupBtn.Click += click;
            control.lookupBtn.Tag = param;
            control.Href = h;

            // Setting a value only replaces the Tag, and the read-only text raises no change event
            // for it. So the filter-changed notification is raised here by hand, with the control
            // as sender.
            param.OnSetParamValue = delegate (string s)
            {
                control.textBox.Tag = s;
                param.OnFilterChanged?.Invoke(control, EventArgs.Empty);
            };

            param.OnSetLookupTitle = delegate (string s)
            {
                control.textBox.Text = s;
            };

            param.OnGetParamValue = delegate ()
            {
                return (string)control.textBox.Tag;
            };

            param.OnSetLookupHref = delegate (XsdHref href)
            {
                control.Href = href;
            };
            param.OnGetLookupHref = delegate ()
            {
                return control.Href;
            };
            return control;
        }
    }


    [System.ComponentModel.DesignerCategory("")]
    public class NumericControl : TextBox
    {
        protected NumericControl(Control parent, int top, Size size, EventHandler changed)
        {
            Parent = parent;
            TextAlign = HorizontalAlignment.Right;
            Size = size;
            Top = top;
            TextChanged += changed;
        }

        /// <summary>
        /// Shared by the integer and double editors. A null value becomes null text, and anything
        /// else is shown through ToString. Reading gives the raw text, unparsed.
        /// </summary>
        protected static readonly SetCtrlValue setValue = delegate (Control ctrl, object value)
        {
            ctrl.Text = (value != null) ? value.ToString() : null;
        };

        protected static readonly GetCtrlValue getValue = delegate (Control ctrl)
        {
            return ctrl.Text;
        };
    }

    public class IntegerControl : NumericControl
    {
        IntegerControl(Control parent, int top, Size size, EventHandler changed)
            : base(parent, top, size, changed)
        {
            KeyPress += DoKeyPress;
        }

        new static IntegerControl GetInstance(Control parent, int top, Size size, EventHandler changed)
        {
            return new IntegerControl(parent, top, size, changed);
        }

        public static Control GetParamControl(WadlFilterParam param)
        {
            Size size = new Size(100, 21);

            return BetweenControl.GetControl(param, GetInstance, size, setValue, getValue);
        }
        /// <summary>
        /// Only digits and control characters such as Backspace get through typing; every other key
        /// is swallowed by setting e.Handled.
        /// </summary>
        private void DoKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }
    }

    public class DoubleControl : NumericControl
    {
        DoubleControl(Control parent, int top, Size size, EventHandler changed) : base(parent, top, size, changed)
        {
            KeyPress += DoKeyPress;
        }

        new static DoubleControl GetInstance(Control parent, int top, Size size, EventHandler changed)
        {
            return new DoubleControl(parent, top, size, changed);
        }

        public static Control GetParamControl(WadlFilterParam param)
        {
            Size size = new Size(100, 21);

            return BetweenControl.GetControl(param, GetInstance, size, setValue, getValue);
        }

        /// <summary>
        /// Accepts digits, control characters and at most one '.'. For example, after "3.1" a
        /// second '.' is swallowed because IndexOf finds the first one. Minus signs and exponents
        /// are rejected.
        /// </summary>
        private void DoKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.'))
            {
                e.Handled = true;
            }
            if (e.KeyChar == '.' && ((TextBox)sender).Text.IndexOf('.') > -1)
            {
                e.Handled = true;
            }
        }
    }

    [System.ComponentModel.DesignerCategory("")]
    class TextControl : TextBox
    {
        protected TextControl(Control parent, int top, Size size, EventHandler changed)
        {
            Parent = parent;
            TextAlign = HorizontalAlignment.Left;
            Size = size;
            Top = top;
            TextChanged += changed;
        }

        static TextControl GetInstance(Control parent, int top, Size size, EventHandler changed)
        {
            return new TextControl(parent, top, size, changed);
        }

        /// <summary>
        /// Binds the text box in the same order as DropDownControl: the setter is bound first, the
        /// default is pushed into the text, and then the getter is bound.
        /// </summary>
        public static Control GetParamControl(WadlFilterParam param)
        {
            Size size = new Size(100, 21);
            TextControl control = GetInstance(null, 0, size, param.OnFilterChanged);

            param.OnSetParamValue = delegate (string s)
            {
                control.Text = s;
            };
            param.Value = param.Default;
            param.OnGetParamValue = delegate ()
            {
                return control.Text;
            };

            return control;
        }
    }

    #endregion

    /// <summary>
    /// Lowercase members are write-only setters that store the raw XML attribute text; the matching
    /// capitalised members read it back or convert it. Until a control binds the callbacks, Value,
    /// LookupHref and related properties fall back to the parsed defaults in _default.
    /// </summary>
    public class WadlFilterParam : LookupParam
    {
        WadlFilter filter;

        /// <summary>
        /// Each read builds a new delegate on the owning filter's DoFilterChanged. Every control
        /// change therefore reaches WadlFilter.OnFilterChanged.
        /// </summary>
        public EventHandler OnFilterChanged { get { return new EventHandler(filter.DoFilterChanged); } }

        string _xmlname;
        string _xmltype;
        XsdType _xsdtype;  // cache     
        string _xmlstyle;
        string _xmlrequired;
        bool? _required;
        string _xmloperator;
        int? _operator;
        List<WadlFilterOption> _xmloptions = new List<WadlFilterOption>();
        string _xmllookup;
        string _xmllang;
        string _xmltitle;
        string _xmltips;

        int idx = -1;
        /// <summary>
        /// Holds up to two parsed default values: slot 0 for a single value or the start of a
        /// range, slot 1 for the end. idx is the current slot; -1 means no default has been added
        /// yet.
        /// </summary>
        object[] _default = new object[2];

        string _xmlgroup = "";

        public WadlFilterParam(WadlFilter filter)
        {
            this.filter = filter;
        }

        public string name { set { _xmlname = value; } }
        public string Name { get { return _xmlname; } }
        // xsd:type   
        public string type
        {
            get { return _xmltype; }
            // Resolves and caches the XsdType as soon as the type name is assigned. The conversion
            // members below (ToXml, ParseQueryProp, ParseBetweenProp, AddDefault) need this cache,
            // and reading them before a type is set dereferences null.
            set
            {
                _xmltype = value;
                if (_xmltype != null)
                {
                    _xsdtype = RestXsd.ResolveLazyType(_xmltype);
                }
            }
        }
        public XsdType XsdType { get { return _xsdtype; } }
        public XsdDefType DefType{ get { return _xsdtype?.DefType ?? XsdDefType.unknown; } }
        public ToXmlFunc ToXml { get { return _xsdtype.ToXml; } }
        public object ParseQueryProp(string value) { return _xsdtype.ParseQueryProp(value); }
        public object[] ParseBetweenProp(string value) { return _xsdtype.ParseBetweenProp(value); }

        public string style { set { _xmlstyle = value; } }

        public string required
        {
            set
            {
                _xmlrequired = value;
                if (_xmlrequired != null)
                    _required = XmlConvert.ToBoolean(_xmlrequired);
            }
        }
        /// <summary>
        /// Throws EConvertError if the required attribute was never set. Callers such as
        /// WadlFilter.ExistsEmptyValue check Visible first, so this is only read for parameters
        /// that have an operator.
        /// </summary>
        public bool Required
        {
            get
            {
                if (!_required.HasValue)
                {
                    throw new EConvertError(_xmlname + " with undefined required attribute");
                }
                else
                {
                    return _required.Value;
                }
            }
        }
        public string @operator
        {
            set
            {
                _xmloperator = value;
                if (_xmloperator != null)
                    _operator = XmlConvert.ToInt32(_xmloperator);
            }
        }
        /// <summary>
        /// Throws EConvertError when no operator attribute was given. AddDefault reads it for every
        /// type except the two structure types, so the operator must be set before defaults are
        /// added.
        /// </summary>
        public int Operator
        {
            get
            {
                if (!_operator.HasValue)
                {
                    throw new EConvertError(_xmlname + " with undefined operator attribute");
                }
                else
                {
                    return _operator.Value;
                }
            }
        }
        /// <summary>
        /// A parameter without an operator attribute is treated as hidden. Such parameters are
        /// skipped by the name indexer and by the required-value check.
        /// </summary>
        public bool Visible { get { return _xmloperator != null; } }
        /// <summary>
        /// Goes through Value, so it checks the control's current text when one is bound, and
        /// Default otherwise.
        /// </summary>
        public bool EmptyValue { get { return string.IsNullOrEmpty(Value); } }

        public string lookup { set { _xmllookup = value; } }
        public string Lookup { get { return _xmllookup; } }
        public bool HasLookup { get { return _xmllookup != null; } }
        public string lang { set { _xmllang = value; } }
        public string Lang { get { return _xmllang; } }
        public string title { set { _xmltitle = value; } }
        public string Title { get { return _xmltitle; } }
        public List<WadlFilterOption> Options { get { return _xmloptions; } }
        public WadlFilterOption FindOptionByValue(string value)
        {
            foreach (WadlFilterOption option in _xmloptions)
            {
                if (string.CompareOrdinal(option.value, value) == 0)
                {
                    return option;
                }
            }
            return null;
        }
        public bool HasOptions { get { return _xmloptions.Count > 0; } }
        /// <summary>
        /// Each call moves the slot forward, capped at 1: the first call fills slot 0 and every
        /// later call overwrites slot 1. Interim-date and foreign-key types store an empty new
        /// object and ignore value. For a between operator on the first call, "a;b" is split and
        /// fills both slots at once, leaving idx at 1. Otherwise the text is parsed into the
        /// current slot.
        /// </summary>
        public void AddDefault(string value)
        {
            if (++idx > 1) idx = 1;
            switch (DefType)
            {
                case XsdDefType.InterimDateStructure:
                    _default[idx] = new XsdInterimDate();
                    return;
                case XsdDefType.ForeignKeyStructure:
                    _default[idx] = new XsdHref();
                    return;
            }
            if (Operator == (int)TFilterOperator.foBetween)
            {
                string[] values = value?.Split(new char[] { ';' });
                if (values != null && values.Length > 1 && idx == 0)
                {
                    _default[idx] = _xsdtype.ParseSimple(values[0], false);
                    _default[++idx] = _xsdtype.ParseSimple(values[1], false);
                    return;
                }
            }

            _default[idx] = _xsdtype.ParseSimple(value, false);
        }

        /// <summary>
        /// Moves the current slot and returns the same instance for chaining. It changes what
        /// DefaultAsHref and DefaultAsInterimDate return, and where the next AddDefault writes.
        /// </summary>
        public WadlFilterParam Idx(int idx)
        {
            this.idx = idx;
            return this;
        }

        public object DefaultAsObject { get { return _default[0]; } }

        public object[] BetweenAsObject { get { return _default; } }
        /// <summary>
        /// Returns null before any default is added or when the type is not a foreign-key
        /// structure. Otherwise it returns the href in the current slot.
        /// </summary>
        public XsdHref DefaultAsHref
        {
            get
            {
                if (idx == -1 || DefType != XsdDefType.ForeignKeyStructure)
                    return null;

                return (XsdHref)_default[idx];
            }
        }

        public XsdInterimDate DefaultAsInterimDate
        {
            get
            {
                if (idx == -1 || DefType != XsdDefType.InterimDateStructure)
                    return null;

                return (XsdInterimDate)_default[idx];
            }
        }

        /// <summary>
        /// Renders only slot 0 as WADL text. Structure types use their own GetWadlData and every
        /// other type uses the XSD type's ToXml. It returns null when slot 0 is empty.
        /// </summary>
        public string Default
        {
            get
            {
                if (_default[0] == null)
                    return null;

                switch (DefType)
                {
                    case XsdDefType.InterimDateStructure:
                        return ((XsdInterimDate)_default[0]).GetWadlData();
                    case XsdDefType.ForeignKeyStructure:
                        return ((XsdHref)_default[0]).GetWadlData();
                    default:
                    return _xsdtype.ToXml(_default[0]);
                }
 
            }
        }
        public OnGetParamValue OnGetParamValue { get; set; }
        public OnSetParamValue OnSetParamValue { get; set; }

        /// <summary>
        /// Reads from the bound control when a getter is set, and otherwise returns Default.
        /// Setting a value with no setter bound is silently dropped.
        /// </summary>
        public string Value
        {
            get { return OnGetParamValue == null ? Default : OnGetParamValue(); }
            set { OnSetParamValue?.Invoke(value); }
        }

        /// <summary>
        /// A null group name is stored as "", so Group is never null and can be used as a key in
        /// WadlFilter's dictionary.
        /// </summary>
        public string group { set { _xmlgroup = value ?? ""; } }
        public string Group { get { return _xmlgroup; } }

        public string tips { set { _xmltips = value; } }
        public string Tips { get { return _xmltips; } }

        /// <summary>
        /// The clone points at the same options list and the same _default array as the original,
        /// so changes to defaults through either one show in both. The control callbacks are not
        /// copied, so the clone reads its defaults until a control binds it.
        /// </summary>
        public WadlFilterParam Clone(WadlFilter clonefilter)
        {
            return new WadlFilterParam(clonefilter)
            {
                _xmlname = _xmlname,
                _xmltype = _xmltype,
                _xsdtype = _xsdtype,
                _xmlstyle = _xmlstyle,
                _xmlrequired = _xmlrequired,
                _required = _required,
                _xmloperator = _xmloperator,
                _operator = _operator,
                _xmllookup = _xmllookup,
                _xmllang = _xmllang,
                _xmltitle = _xmltitle,
                _xmloptions = _xmloptions,
                idx = idx,
                _default = _default,
                _xmlgroup = _xmlgroup,
                _xmltips = _xmltips
            };
        }

        public OnGetLookupHref OnGetLookupHref { get; set; }
        public OnSetLookupHref OnSetLookupHref { get; set; }

        /// <summary>
        /// With no control bound, this falls back to the slot-0 default href; reading it through
        /// Idx(0) also resets the current slot to 0.
        /// </summary>
        public XsdHref LookupHref
        {
            get { return OnGetLookupHref == null ? Idx(0).DefaultAsHref : OnGetLookupHref(); }
            set { OnSetLookupHref?.Invoke(value); }
        }

        public bool HasLookupTitleQuery { get { return !string.IsNullOrEmpty(LookupHref?.HRef); } }
        public string LookupTitleQuery { get { return LookupHref?.HRef; } }

        public OnSetLookupTitle OnSetLookupTitle { get; set; }

        /// <summary>
        /// Updates the text shown in the control and also stores the title on the current href, if
        /// there is one.
        /// </summary>
        public string LookupTitle
        {
            set
            {
                OnSetLookupTitle?.Invoke(value);
                LookupHref?.SetTitle(value);
            }
        }

        public bool HasLookupTitle { get { return LookupHref?.HasTitle ?? false; } }

        /// <summary>
        /// Pushes the stored defaults back into the bound control. For a between operator, both
        /// slots are rendered and joined as "first;second"; otherwise only slot 0 is used. A
        /// foreign key also restores the href and its title. With no control bound, every call here
        /// does nothing.
        /// </summary>
        public void RestoreValue()
        {
            string getvalues(Func<int,string> getvalue) { return Operator == (int)TFilterOperator.foBetween ? getvalue(0) + ";" + getvalue(1) : getvalue(0); };

            switch (DefType)
            {
                case XsdDefType.InterimDateStructure:
                {
                    OnSetParamValue?.Invoke(getvalues(i => ((XsdInterimDate)_default[i]).GetWadlData()));
                    break;
                }
                case XsdDefType.ForeignKeyStructure:
                {
                    XsdHref href = (XsdHref)_default[0];
                    LookupHref = href;
                    OnSetParamValue?.Invoke(href?.GetWadlData());
                    OnSetLookupTitle?.Invoke(href?.Title);
                    break;
                }
                default:
                {
                    OnSetParamValue?.Invoke(getvalues(i => _default[i] == null ? null : _xsdtype.ToXml(_default[i])));
                    break;
                }
            }
        }
    }

    public class InvalidQueryException : System.SystemException
    {
        public InvalidQueryException(string message)
        : base(message)
        {
        }
    }


    /// <summary>
    /// Property names must stay "value" and "title", because DropDownControl binds to them by name.
    /// </summary>
    public class WadlFilterOption
    {
        public string value { get; set; }
        public string lang { get; set; }
        public string title { get; set; }
    }

    /// <summary>
    /// A group counts as visible when at least one of its parameters has an operator attribute.
    /// </summary>
    public class WadlGroup : List<WadlFilterParam>
    {
        public bool Visible { get => Exists(e => e.Visible); }
    }

    public class WadlFilter: WadlGroup
    {
        readonly int orgPk;

        /// <summary>
        /// Pre-seeded with the "" group, so that group exists even when no parameter uses it.
        /// </summary>
        readonly Dictionary<string, WadlGroup> groups = new Dictionary<string, WadlGroup> { { "", new WadlGroup() } };

        public WadlFilter(int orgPk)
        {
            this.orgPk = orgPk;
        }

        /// <summary>
        /// Each parameter goes into its group's list, which is created on first use, and into the
        /// flat list. This is a new method, not an override: adding through a List or WadlGroup
        /// reference puts the parameter only in the flat list.
        /// </summary>
        public void Add(WadlFilterParam param)
        {

            if (!groups.TryGetValue(param.Group, out WadlGroup value))
            {
                value = new WadlGroup();
                groups.Add(param.Group, value);
            }
            value.Add(param);
            base.Add(param);
        }

        public void ForEachGroup(Action<string,WadlGroup> action)
        {
            foreach (var e in groups)
            {
                action.Invoke(e.Key, e.Value);
            }
        }

        public Action OnFilterChanged { get; set; }

        public void DoFilterChanged(object sender, EventArgs e)
        {
            OnFilterChanged?.Invoke();
        }

        /// <summary>
        /// Returns the first visible parameter whose name matches exactly (ordinal comparison), or
        /// null. Hidden parameters are never returned, even when the name matches.
        /// </summary>
        public WadlFilterParam this[string index]
        {
            get {
                foreach (var e in this)
                {
                    if (e.Visible && string.Equals(e.Name, index))
                        return e;
                }
                return null;
            }
        }
        /// <summary>
        /// Finds the first visible, required parameter whose current value is null or empty. It
        /// hands the caller a message with that parameter's title and returns true; returns false
        /// when every such parameter has a value.
        /// </summary>
        public bool ExistsEmptyValue(Action<string> action)
        {
            var param = Find(p => p.Visible && p.Required && p.EmptyValue);
            bool rc = param != null;
            if (param != null && action != null)
            {
                action(Strings.EmptyFilterParam + " \"" + param.Title + "\"");
            }
            return rc;
        }

        /// <summary>
        /// Each parameter is cloned against the new filter and added through Add, so the grouping
        /// is rebuilt and the params' filter-changed handlers point at the clone.
        /// </summary>
        public WadlFilter Clone()
        {
            var clone = new WadlFilter(orgPk);
            ForEach(param => clone.Add(param.Clone(clone)));
            return clone;
        }

        public int OrgPk { get { return orgPk; } }
    }
}
