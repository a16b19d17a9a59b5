using System.Drawing;
using System.Windows.Forms;

namespace wisper.Utils
{
    /// <summary>
    /// 图标工具
    /// </summary>
    public static class IconHelper
    {
        /// <summary>
        /// 由位图资源创建指定尺寸的图标
        /// </summary>
        /// <param name="bitmap">位图</param>
        /// <param name="size">图标尺寸</param>
        public static Icon CreateIconFromResource(Bitmap bitmap, Size size)
        {
            using (var scaled = new Bitmap(bitmap, size))
            {
                return Icon.FromHandle(scaled.GetHicon());
            }
        }

        /// <summary>
        /// 获取系统应用图标尺寸
        /// </summary>
        public static Size GetAppIconSize()
        {
            return SystemInformation.IconSize;
        }
    }
}
