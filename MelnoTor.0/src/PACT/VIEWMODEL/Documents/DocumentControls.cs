/*
 * Plain data holders that document views bind to: controls built from several parts (a number's
 * prefix combo and text, a currency and its rate), grid column descriptions, and list and
 * checked-list items. Classes with constructors create their nested controls with starting text or
 * values, so bindings can read them without null checks. The other classes start with default
 * property values.
 */
using System.Data;
using PACT.COMMON;

namespace PACT.VIEWMODEL
{
    /// <summary>The document number: prefix (ComboBox) and number (TextBox).</summary>
    public class PactComboTextData : PactControlData
    {
        public PactComboTextData()
        {
            // Text starts as an empty string rather than null, and the combo keeps
            // PactComboBoxData's own defaults.
            TextBox = new PactTextBoxData { Text = "" };
            ComboBox = new PactComboBoxData();
        }

        public PactTextBoxData TextBox { get; set; }
        public PactComboBoxData ComboBox { get; set; }
    }

    public class PactCurrencyData : PactControlData
    {
        public PactCurrencyData()
        {
            // Both parts hold text. The currency combo starts on the value "1" and the rate on the
            // text "1", so anything that uses the rate must parse the string.
            Currency = new PactComboBoxData { SelectedValue = "1" };
            ExchangeRate = new PactTextBoxData { Text = "1" };
        }

        public PactComboBoxData Currency { get; set; }
        public PactTextBoxData ExchangeRate { get; set; }
    }

    public class PactDatePickerData : PactVoucherDateData
    {
    }

    public class PactTextAreaData : PactControlData
    {
        public string Text { get; set; }
    }

    public class PactCheckBoxData : PactControlData
    {
    }

    public class PactLinkData : PactControlData
    {
    }

    public class ComboBoxItems
    {
        public string Value { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
    }

    /// <summary>One variable of an expression sent by the app (MCommonController.EvaluateExpression).</summary>
    public class MimizField
    {
        public object Value { get; set; }
    }

    /// <summary>A column of a document grid: DisplayMember holds the text, ValueMember the key of a list box column.</summary>
    public class DgColumn
    {
        public string ID { get; set; }
        public string Header { get; set; }
        public int TypeID { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public int CostCenterID { get; set; }
        public string DataType { get; set; }
        public bool IsColumnUserDefined { get; set; }
        public bool IsMandatory { get; set; }
        /// <summary>
        /// The table and the view are separate auto-properties, so setting one does not fill the
        /// other.
        /// </summary>
        public DataTable ComboDataTable { get; set; }
        public DataView ComboData { get; set; }
    }

    public class CheckedListBoxItem
    {
        /// <summary>
        /// All three values must be given when the item is created, because there is no
        /// parameterless constructor.
        /// </summary>
        public CheckedListBoxItem(string name, string value, bool isChecked)
        {
            Name = name;
            Value = value;
            IsChecked = isChecked;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsChecked { get; set; }
    }
}
