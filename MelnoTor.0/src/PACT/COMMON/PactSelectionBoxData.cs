namespace PACT.COMMON
{
    // A document field whose text is picked from a selection list (DBColumnID, DBColumnName, Visible: PactControlData).
    public class PactSelectionBoxData : PactControlData
    {
        public string Text { get; set; }
    }

    // The code field of a quick-add screen.
    public class PactCodeData : PactControlData
    {
        public string Text { get; set; } = "";
    }
}
