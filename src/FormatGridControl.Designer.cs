namespace ELBETO.UniversalProgrammer.Core
{
    partial class FormatGridControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormatGridControl));
            this.formatParamsGridControl = new DevExpress.XtraGrid.GridControl();
            this.formatParamsGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.repositoryItemGridLookUpEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemGridLookUpEdit();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.formatParamsGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.formatParamsGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemGridLookUpEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // formatParamsGridControl
            // 
            resources.ApplyResources(this.formatParamsGridControl, "formatParamsGridControl");
            this.formatParamsGridControl.MainView = this.formatParamsGridView;
            this.formatParamsGridControl.Name = "formatParamsGridControl";
            this.formatParamsGridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemGridLookUpEdit1});
            this.formatParamsGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.formatParamsGridView});
            // 
            // formatParamsGridView
            // 
            this.formatParamsGridView.GridControl = this.formatParamsGridControl;
            this.formatParamsGridView.Name = "formatParamsGridView";
            this.formatParamsGridView.OptionsCustomization.AllowColumnMoving = false;
            this.formatParamsGridView.OptionsCustomization.AllowFilter = false;
            this.formatParamsGridView.OptionsCustomization.AllowGroup = false;
            this.formatParamsGridView.OptionsCustomization.AllowSort = false;
            this.formatParamsGridView.OptionsView.ShowGroupPanel = false;
            this.formatParamsGridView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.formatParamsGridView_CustomDrawCell);
            this.formatParamsGridView.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.formatParamsGridView_ShowingEditor);
            this.formatParamsGridView.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.formatParamsGridView_CellValueChanged);
            this.formatParamsGridView.ValidatingEditor += new DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventHandler(this.formatParamsGridView_ValidatingEditor);
            // 
            // repositoryItemGridLookUpEdit1
            // 
            resources.ApplyResources(this.repositoryItemGridLookUpEdit1, "repositoryItemGridLookUpEdit1");
            this.repositoryItemGridLookUpEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("repositoryItemGridLookUpEdit1.Buttons"))))});
            this.repositoryItemGridLookUpEdit1.Name = "repositoryItemGridLookUpEdit1";
            this.repositoryItemGridLookUpEdit1.View = this.gridView1;
            // 
            // gridView1
            // 
            this.gridView1.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // FormatGridControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.formatParamsGridControl);
            this.Name = "FormatGridControl";
            ((System.ComponentModel.ISupportInitialize)(this.formatParamsGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.formatParamsGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemGridLookUpEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);

        }

        private DevExpress.XtraGrid.GridControl formatParamsGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView formatParamsGridView;
        private DevExpress.XtraEditors.Repository.RepositoryItemGridLookUpEdit repositoryItemGridLookUpEdit1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        #endregion
    }
}
