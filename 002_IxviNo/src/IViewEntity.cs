/*
 * One contract for row wrappers, so each can be shown, sorted by column and exported alike.
 */
using NPOI.SS.UserModel;

namespace IxviNo
{
    /// <summary>
    /// 表格行的包装：ToRow给出一行各列的值，ToSort给出按列排序的键(null为不可排序)，Export写入Excel一行。
    /// </summary>
    public interface IViewEntity
    {
        object[] ToRow(int i);
        object ToSort(int i);
        void Export(IRow row);
    }
}
