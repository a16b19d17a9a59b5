/*
 * A UserControl base class whose constructor applies designer-style setup (font-based
 * auto-scaling), and whose Dispose releases the designer components container when one exists.
 */
using System.Windows.Forms;

namespace wisper.UI.Components
{
    /// <summary>
    /// UI组件基类 - 所有自定义UI组件的基类
    /// </summary>
    public class BaseComponent : UserControl
    {
        public BaseComponent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 清理资源
        /// </summary>
        /// <param name="disposing">是否正在释放资源</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never creates components, so it stays null and this branch is
            // skipped.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 必需的设计器变量
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BaseComponent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "BaseComponent";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
