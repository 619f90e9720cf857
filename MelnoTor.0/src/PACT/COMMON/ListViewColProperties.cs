namespace PACT.COMMON
{
    // One column of a list view as sent to the web grid (field, title, width in pixels).
    public class ListViewColProperties
    {
        public string field { get; set; }
        public string title { get; set; }
        public int width { get; set; }
    }
}
