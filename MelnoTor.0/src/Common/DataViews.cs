using System.Data;

namespace MelnoTor._0
{
    /// <summary>
    /// Mono's System.Data.DataSetExtensions throws PlatformNotSupportedException from DataTable.AsDataView(); the code of
    /// MelnoTor._0.* finds this one first (its own namespace before its usings): a DataView of the table, as on .NET.
    /// </summary>
    public static class DataViews
    {
        public static DataView AsDataView(this DataTable table)
        {
            return new DataView(table);
        }
    }
}
