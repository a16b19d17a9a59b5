namespace wisper.UI.LoginDialog
{
    partial class LoginDialog
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Label lblLogo;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblWarning;
        private System.Windows.Forms.Label lblPhoneLabel;
        private System.Windows.Forms.Panel pnlPhoneInput;
        private System.Windows.Forms.Label lblCountryCode;
        private System.Windows.Forms.TextBox txtPhoneNumber;
        private System.Windows.Forms.Label lblVerifyCodeLabel;
        private System.Windows.Forms.Panel pnlVerifyCodeInput;
        private System.Windows.Forms.TextBox txtVerifyCode;
        private System.Windows.Forms.Button btnGetVerifyCode;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Label lblAgreement;
        private System.Windows.Forms.Label lblLoading;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lblLoading = new System.Windows.Forms.Label();
            this.lblAgreement = new System.Windows.Forms.Label();
            this.btnLogin = new System.Windows.Forms.Button();
            this.pnlVerifyCodeInput = new System.Windows.Forms.Panel();
            this.btnGetVerifyCode = new System.Windows.Forms.Button();
            this.txtVerifyCode = new System.Windows.Forms.TextBox();
            this.lblVerifyCodeLabel = new System.Windows.Forms.Label();
            this.pnlPhoneInput = new System.Windows.Forms.Panel();
            this.txtPhoneNumber = new System.Windows.Forms.TextBox();
            this.lblCountryCode = new System.Windows.Forms.Label();
            this.lblPhoneLabel = new System.Windows.Forms.Label();
            this.lblWarning = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblLogo = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.pnlMain.SuspendLayout();
            this.pnlVerifyCodeInput.SuspendLayout();
            this.pnlPhoneInput.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(45, 52, 67);
            this.pnlMain.Controls.Add(this.lblLoading);
            this.pnlMain.Controls.Add(this.lblAgreement);
            this.pnlMain.Controls.Add(this.btnLogin);
            this.pnlMain.Controls.Add(this.pnlVerifyCodeInput);
            this.pnlMain.Controls.Add(this.lblVerifyCodeLabel);
            this.pnlMain.Controls.Add(this.pnlPhoneInput);
            this.pnlMain.Controls.Add(this.lblPhoneLabel);
            this.pnlMain.Controls.Add(this.lblWarning);
            this.pnlMain.Controls.Add(this.lblTitle);
            this.pnlMain.Controls.Add(this.lblLogo);
            this.pnlMain.Controls.Add(this.btnClose);
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(533, 625);
            this.pnlMain.TabIndex = 0;
            // 
            // lblLoading
            // 
            this.lblLoading.AutoSize = true;
            this.lblLoading.Font = new System.Drawing.Font("微软雅黑", 10F);
            this.lblLoading.ForeColor = System.Drawing.Color.FromArgb(74, 144, 226);
            this.lblLoading.Location = new System.Drawing.Point(233, 500);
            this.lblLoading.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Size = new System.Drawing.Size(102, 23);
            this.lblLoading.TabIndex = 12;
            this.lblLoading.Text = "LOADING...";
            this.lblLoading.Visible = false;
            // 
            // lblAgreement
            // 
            this.lblAgreement.AutoSize = true;
            this.lblAgreement.Font = new System.Drawing.Font("微软雅黑", 8F);
            this.lblAgreement.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.lblAgreement.Location = new System.Drawing.Point(116, 571);
            this.lblAgreement.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblAgreement.Name = "lblAgreement";
            this.lblAgreement.Size = new System.Drawing.Size(289, 20);
            this.lblAgreement.TabIndex = 11;
            this.lblAgreement.Text = "登录即表示同意《用户协议》和《隐私政策》";
            // 
            // btnLogin
            // 
            this.btnLogin.BackColor = System.Drawing.Color.FromArgb(74, 144, 226);
            this.btnLogin.FlatAppearance.BorderSize = 0;
            this.btnLogin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLogin.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Bold);
            this.btnLogin.ForeColor = System.Drawing.Color.White;
            this.btnLogin.Location = new System.Drawing.Point(67, 432);
            this.btnLogin.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(400, 50);
            this.btnLogin.TabIndex = 10;
            this.btnLogin.Text = "登录";
            this.btnLogin.UseVisualStyleBackColor = false;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // pnlVerifyCodeInput
            // 
            this.pnlVerifyCodeInput.BackColor = System.Drawing.Color.FromArgb(55, 62, 77);
            this.pnlVerifyCodeInput.Controls.Add(this.btnGetVerifyCode);
            this.pnlVerifyCodeInput.Controls.Add(this.txtVerifyCode);
            this.pnlVerifyCodeInput.Location = new System.Drawing.Point(67, 320);
            this.pnlVerifyCodeInput.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pnlVerifyCodeInput.Name = "pnlVerifyCodeInput";
            this.pnlVerifyCodeInput.Size = new System.Drawing.Size(400, 50);
            this.pnlVerifyCodeInput.TabIndex = 7;
            // 
            // btnGetVerifyCode
            // 
            this.btnGetVerifyCode.BackColor = System.Drawing.Color.Transparent;
            this.btnGetVerifyCode.FlatAppearance.BorderSize = 0;
            this.btnGetVerifyCode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnGetVerifyCode.Font = new System.Drawing.Font("微软雅黑", 9F);
            this.btnGetVerifyCode.ForeColor = System.Drawing.Color.FromArgb(74, 144, 226);
            this.btnGetVerifyCode.Location = new System.Drawing.Point(267, 6);
            this.btnGetVerifyCode.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnGetVerifyCode.Name = "btnGetVerifyCode";
            this.btnGetVerifyCode.Size = new System.Drawing.Size(120, 38);
            this.btnGetVerifyCode.TabIndex = 1;
            this.btnGetVerifyCode.Text = "获取验证码";
            this.btnGetVerifyCode.UseVisualStyleBackColor = false;
            this.btnGetVerifyCode.Click += new System.EventHandler(this.btnGetVerifyCode_Click);
            // 
            // txtVerifyCode
            // 
            this.txtVerifyCode.BackColor = System.Drawing.Color.FromArgb(55, 62, 77);
            this.txtVerifyCode.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtVerifyCode.Font = new System.Drawing.Font("微软雅黑", 10F);
            this.txtVerifyCode.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.txtVerifyCode.Location = new System.Drawing.Point(13, 14);
            this.txtVerifyCode.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtVerifyCode.Name = "txtVerifyCode";
            this.txtVerifyCode.Size = new System.Drawing.Size(240, 22);
            this.txtVerifyCode.TabIndex = 0;
            this.txtVerifyCode.Text = "请输入4位验证码";
            this.txtVerifyCode.TextChanged += new System.EventHandler(this.txtVerifyCode_TextChanged);
            this.txtVerifyCode.Enter += new System.EventHandler(this.txtVerifyCode_Enter);
            this.txtVerifyCode.Leave += new System.EventHandler(this.txtVerifyCode_Leave);
            // 
            // lblVerifyCodeLabel
            // 
            this.lblVerifyCodeLabel.AutoSize = true;
            this.lblVerifyCodeLabel.Font = new System.Drawing.Font("微软雅黑", 9F);
            this.lblVerifyCodeLabel.ForeColor = System.Drawing.Color.FromArgb(200, 200, 200);
            this.lblVerifyCodeLabel.Location = new System.Drawing.Point(67, 295);
            this.lblVerifyCodeLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblVerifyCodeLabel.Name = "lblVerifyCodeLabel";
            this.lblVerifyCodeLabel.Size = new System.Drawing.Size(54, 20);
            this.lblVerifyCodeLabel.TabIndex = 6;
            this.lblVerifyCodeLabel.Text = "验证码";
            // 
            // pnlPhoneInput
            // 
            this.pnlPhoneInput.BackColor = System.Drawing.Color.FromArgb(55, 62, 77);
            this.pnlPhoneInput.Controls.Add(this.txtPhoneNumber);
            this.pnlPhoneInput.Controls.Add(this.lblCountryCode);
            this.pnlPhoneInput.Location = new System.Drawing.Point(67, 220);
            this.pnlPhoneInput.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pnlPhoneInput.Name = "pnlPhoneInput";
            this.pnlPhoneInput.Size = new System.Drawing.Size(400, 50);
            this.pnlPhoneInput.TabIndex = 5;
            // 
            // txtPhoneNumber
            // 
            this.txtPhoneNumber.BackColor = System.Drawing.Color.FromArgb(55, 62, 77);
            this.txtPhoneNumber.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtPhoneNumber.Font = new System.Drawing.Font("微软雅黑", 10F);
            this.txtPhoneNumber.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.txtPhoneNumber.Location = new System.Drawing.Point(73, 14);
            this.txtPhoneNumber.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtPhoneNumber.Name = "txtPhoneNumber";
            this.txtPhoneNumber.Size = new System.Drawing.Size(313, 22);
            this.txtPhoneNumber.TabIndex = 1;
            this.txtPhoneNumber.Text = "请输入手机号";
            this.txtPhoneNumber.TextChanged += new System.EventHandler(this.txtPhoneNumber_TextChanged);
            this.txtPhoneNumber.Enter += new System.EventHandler(this.txtPhoneNumber_Enter);
            this.txtPhoneNumber.Leave += new System.EventHandler(this.txtPhoneNumber_Leave);
            // 
            // lblCountryCode
            // 
            this.lblCountryCode.AutoSize = true;
            this.lblCountryCode.Font = new System.Drawing.Font("微软雅黑", 10F);
            this.lblCountryCode.ForeColor = System.Drawing.Color.FromArgb(200, 200, 200);
            this.lblCountryCode.Location = new System.Drawing.Point(13, 14);
            this.lblCountryCode.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblCountryCode.Name = "lblCountryCode";
            this.lblCountryCode.Size = new System.Drawing.Size(43, 23);
            this.lblCountryCode.TabIndex = 0;
            this.lblCountryCode.Text = "+86";
            // 
            // lblPhoneLabel
            // 
            this.lblPhoneLabel.AutoSize = true;
            this.lblPhoneLabel.Font = new System.Drawing.Font("微软雅黑", 9F);
            this.lblPhoneLabel.ForeColor = System.Drawing.Color.FromArgb(200, 200, 200);
            this.lblPhoneLabel.Location = new System.Drawing.Point(67, 195);
            this.lblPhoneLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblPhoneLabel.Name = "lblPhoneLabel";
            this.lblPhoneLabel.Size = new System.Drawing.Size(54, 20);
            this.lblPhoneLabel.TabIndex = 4;
            this.lblPhoneLabel.Text = "手机号";
            // 
            // lblWarning
            // 
            this.lblWarning.AutoSize = true;
            this.lblWarning.Font = new System.Drawing.Font("微软雅黑", 9F);
            this.lblWarning.ForeColor = System.Drawing.Color.FromArgb(255, 165, 0);
            this.lblWarning.Location = new System.Drawing.Point(77, 142);
            this.lblWarning.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(229, 20);
            this.lblWarning.TabIndex = 3;
            this.lblWarning.Text = "🔒 请输入手机号获取验证码登录";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("微软雅黑", 16F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(193, 88);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(150, 36);
            this.lblTitle.TabIndex = 2;
            this.lblTitle.Text = "手机号登录";
            // 
            // lblLogo
            // 
            this.lblLogo.BackColor = System.Drawing.Color.FromArgb(25, 32, 47);
            this.lblLogo.Font = new System.Drawing.Font("微软雅黑", 14F, System.Drawing.FontStyle.Bold);
            this.lblLogo.ForeColor = System.Drawing.Color.White;
            this.lblLogo.Location = new System.Drawing.Point(400, 25);
            this.lblLogo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblLogo.Name = "lblLogo";
            this.lblLogo.Size = new System.Drawing.Size(67, 62);
            this.lblLogo.TabIndex = 1;
            this.lblLogo.Text = "OA";
            this.lblLogo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.FromArgb(65, 72, 87);
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Bold);
            this.btnClose.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.btnClose.Location = new System.Drawing.Point(27, 25);
            this.btnClose.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(40, 38);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "×";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // LoginDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(25, 32, 47);
            this.ClientSize = new System.Drawing.Size(533, 625);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "LoginDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "登录";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlVerifyCodeInput.ResumeLayout(false);
            this.pnlVerifyCodeInput.PerformLayout();
            this.pnlPhoneInput.ResumeLayout(false);
            this.pnlPhoneInput.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
