using System.Windows.Forms;

namespace wisper.UI
{
    /// <summary>
    /// 自定义下拉框
    /// </summary>
    public class CustomComboBox : ComboBox
    {
    }
}
