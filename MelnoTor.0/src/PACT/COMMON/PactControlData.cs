/*
 * Holds the state of one field on a document or master screen. PactControlData carries the column
 * definition that every kind of field shares, and each subclass adds the value its own control
 * shows: text, a list choice, a date or a history entry. The constructors put empty strings in
 * place of null, so code reading Lbl, SectionID or Text gets "" on a field that was never filled.
 */
using System;
using System.Collections.Generic;
using PACT.VIEWMODEL;

namespace PACT.COMMON
{
    /// <summary>One field of a document or master screen, made from a row of its definition (ADM_CostCenterDef).</summary>
    public class PactControlData
    {
        /// <summary>
        /// A new field starts visible. Lbl and SectionID start empty, so comparing them never meets
        /// null.
        /// </summary>
        public PactControlData()
        {
            Visible = true;
            Lbl = "";
            SectionID = "";
        }

        public long DBColumnID { get; set; }          // CostCenterColID
        public string DBColumnName { get; set; }      // SysColumnName, e.g. VoucherNo, DocDate, dcAlpha1, dcCCNID2
        public string SysColumnName { get; set; }
        public string SysTableName { get; set; }
        public string Lbl { get; set; }               // UserColumnName: the name expressions use
        public string Label { get; set; }
        public string DataType { get; set; }          // ColumnDataType: TEXT, NUMERIC, LISTBOX, DATE ...
        public string DefaultValue { get; set; }
        public string SectionID { get; set; }
        public int CCID { get; set; }                 // ColumnCostCenterID of a list box
        public bool IsColumnUserDefined { get; set; }
        public bool IsMandatory { get; set; }
        public bool Visible { get; set; }
        public string Expression { get; set; }
        public int Action { get; set; }
        public string Message { get; set; }
    }

    public class PactTextBoxData : PactControlData
    {
        public PactTextBoxData()
        {
            Text = "";
        }

        public string Text { get; set; }
        public string Xaml { get; set; }
    }

    public class PactComboBoxData : PactControlData
    {
        public PactComboBoxData()
        {
            Items = new List<ComboBoxItems>();
            selectedValue = "";
        }

        public List<ComboBoxItems> Items { get; set; }
        public ComboBoxItems SelectedItem { get; set; }

        private string selectedValue;
        /// <summary>
        /// The text of the chosen value is kept separately from the item object, so a value that is
        /// not in Items can still be stored.
        /// </summary>
        public string SelectedValue
        {
            get
            {
                return selectedValue;
            }
            // Setting the value also looks up the item with the same Value. If nothing matches, or
            // Items is still empty, SelectedItem becomes null. Filling or replacing Items
            // afterwards does not update SelectedItem.
            set
            {
                selectedValue = value;
                SelectedItem = Items.Find(i => i.Value == value);
            }
        }

        /// <summary>
        /// Never returns null. It tries the stored item first, then searches Items again, then
        /// builds a new item. For example, a value "X9" that is not in the list gives an item whose
        /// Value and Name are both "X9".
        /// </summary>
        public ComboBoxItems GetselectedItem()
        {
            // An item that is not in the list is shown by its value.
            return SelectedItem ?? Items.Find(i => i.Value == SelectedValue) ?? new ComboBoxItems { Value = SelectedValue, Name = SelectedValue };
        }
    }

    public class PactListBoxData : PactControlData
    {
        public PactListBoxData()
        {
            // The value starts as a boxed long 0, so an untouched list box reads as id 0, not
            // null.
            SelectedValue = 0L;
            SelectedValueText = "";
            Text = "";
        }

        public object SelectedValue { get; set; }
        public string SelectedValueText { get; set; }
        public string Text { get; set; }
    }

    public class PactCodeNameListBoxData : PactControlData
    {
        public PactCodeNameListBoxData()
        {
            Name = new PactListBoxData();
        }

        /// <summary>
        /// No value is stored here. The property reads and writes Name.SelectedValue, so putting a
        /// different Name object in place changes what this returns.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                return Name.SelectedValue;
            }
            set
            {
                Name.SelectedValue = value;
            }
        }

        public PactListBoxData Name { get; set; }
    }

    public class PactDateTimeData : PactControlData
    {
        public PactDateTimeData()
        {
            Text = "";
        }

        public DateTime? Date { get; set; }
        public string Text { get; set; }
        public bool ShowTimePicker { get; set; }
    }

    public class PactVoucherDateData : PactControlData
    {
        public DateTime? Date { get; set; }
    }

    public class PactExtraFieldDateData : PactControlData
    {
        public DateTime? Date { get; set; }
    }

    public class PactHistoryData : PactControlData
    {
        /// <summary>
        /// The history choice is a plain long, so it defaults to 0.
        /// </summary>
        public long SelectedValue { get; set; }
        public string XML { get; set; }
    }
}
