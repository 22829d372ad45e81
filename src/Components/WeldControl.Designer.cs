namespace Components {
    partial class WeldControl {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            SuspendLayout();
            // 
            // ContentPanel
            // 
            ContentPanel.Size = new Size(2149, 1158);
            // 
            // HeaderPanel
            // 
            HeaderPanel.Size = new Size(2149, 45);
            // 
            // WeldControl
            // 
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "WeldControl";
            Size = new Size(2149, 1208);
            ResumeLayout(false);
        }

        #endregion
    }
}
