/*
 * Builds a sample 7×4 matrix and writes both its plain export and its grouped summary to HTML
 * files for manual checking.
 */
using System.Text;

namespace ZALVARO
{
    static class VTest
    {
        public static void DoStatistics()
        {
            VStatHelper helper = new VStatHelper().setAddTotalRow(true);
            VHtmlTable tbl = new VHtmlTable();

            // The columns are group, subgroup, a decimal amount and a count of 1; Add fills the
            // matrix row by row, four values per row.
            VMatrix mtx = VMatrix.CreateMatrix(7, 4);
            mtx.BeginWrite().
                Add("PS").
                Add("ZZ").
                Add("15.02").
                Add("1").

                Add("PS").
                Add("ZZ").
                Add("26.03").
                Add("1").

                Add("PS").
                Add("FN").
                Add("47.15").
                Add("1").

                Add("DP").
                Add("FN").
                Add("55.84").
                Add("1").

                Add("DP").
                Add("ZZ").
                Add("78.64").
                Add("1").

                Add("LG").
                Add("FN").
                Add("19.00").
                Add("1").

                Add("LG").
                Add("FN").
                Add("23.25").
                Add("1");

            System.IO.File.WriteAllText(@"d:\old.html", mtx.Export().MakeHtml("old"), Encoding.UTF8);

            // Groups by column 0, then column 1, and sums column 2 as double and column 3 as int,
            // so PS/ZZ shows 41.05 and 2 and each group gets a 合计 row.
            helper.doStatistic(mtx, new int[] { 0, 1 }, new int[] { 2, 3 }, new char[] { 'F', 'I' }, tbl);

            System.IO.File.WriteAllText(@"d:\tree.html", tbl.MakeHtml("tree"), Encoding.UTF8);
        }
    }
}
