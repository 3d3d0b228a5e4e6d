/*
 * Builds the main window: a folder tree on the left and a detail view on the right, split by a
 * splitter, or the tree alone filling the window. On load it gets the tree controller and its
 * folder view controller from the shared infrastructure, places their views with ShowViews, then
 * registers a message listener keyed by the app instance key. A message with Param 0 brings the
 * window to the front. On close it unregisters the listener and notifies the infrastructure.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;


namespace TallaNix
{
  using System.Windows.Forms;


  public partial class MainForm : DevExpress.XtraEditors.XtraForm
  {
    #region Designer

    /// <summary>
    /// Owns the image collections, look-and-feel and docking controller created with it, so Dispose
    /// releases them together.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private DevExpress.XtraEditors.PanelControl contentPanel;
    private DevExpress.XtraEditors.PanelControl layoutPanel;
    private DevExpress.XtraEditors.PanelControl layoutLeftPanel;
    private DevExpress.XtraEditors.PanelControl treePanel;
    private DevExpress.XtraEditors.SplitterControl splitter1;
    private DevExpress.XtraEditors.PanelControl layoutRightInternalPanel;
    private DevExpress.XtraEditors.PanelControl rightPanel;
    private DevExpress.XtraEditors.PanelControl panel1;
    private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel;
    private DevExpress.XtraEditors.PanelControl layoutLeftInternalPanel;
    private DevExpress.XtraBars.DefaultBarAndDockingController defaultBarAndDockingController1;
    private ConfManagerResources.ImageCollectionView imageCollectionView16;
    private ConfManagerResources.ImageCollectionView imageCollectionView24;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Docked controls added later are docked first, so layoutLeftPanel takes the left 341 pixels,
    /// splitter1 sits beside it and panel1 fills what remains.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      contentPanel = new DevExpress.XtraEditors.PanelControl();
      layoutPanel = new DevExpress.XtraEditors.PanelControl();
      panel1 = new DevExpress.XtraEditors.PanelControl();
      layoutRightInternalPanel = new DevExpress.XtraEditors.PanelControl();
      rightPanel = new DevExpress.XtraEditors.PanelControl();
      splitter1 = new DevExpress.XtraEditors.SplitterControl();
      layoutLeftPanel = new DevExpress.XtraEditors.PanelControl();
      layoutLeftInternalPanel = new DevExpress.XtraEditors.PanelControl();
      treePanel = new DevExpress.XtraEditors.PanelControl();
      imageCollectionView16 = new ConfManagerResources.ImageCollectionView(components);
      imageCollectionView24 = new ConfManagerResources.ImageCollectionView(components);
      defaultLookAndFeel = new DevExpress.LookAndFeel.DefaultLookAndFeel(components);
      defaultBarAndDockingController1 = new DevExpress.XtraBars.DefaultBarAndDockingController(components);
      ((System.ComponentModel.ISupportInitialize)contentPanel).BeginInit();
      contentPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)layoutPanel).BeginInit();
      layoutPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)panel1).BeginInit();
      panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)layoutRightInternalPanel).BeginInit();
      layoutRightInternalPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)rightPanel).BeginInit();
      ((System.ComponentModel.ISupportInitialize)layoutLeftPanel).BeginInit();
      layoutLeftPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)layoutLeftInternalPanel).BeginInit();
      layoutLeftInternalPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)treePanel).BeginInit();
      ((System.ComponentModel.ISupportInitialize)imageCollectionView16).BeginInit();
      ((System.ComponentModel.ISupportInitialize)imageCollectionView24).BeginInit();
      SuspendLayout();
      //
      // contentPanel
      //
      contentPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      contentPanel.Controls.Add(layoutPanel);
      contentPanel.Dock = DockStyle.Fill;
      contentPanel.Location = new System.Drawing.Point(0, 0);
      contentPanel.Name = "contentPanel";
      contentPanel.Size = new System.Drawing.Size(1223, 691);
      contentPanel.TabIndex = 5;
      //
      // layoutPanel
      //
      layoutPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      layoutPanel.Controls.Add(panel1);
      layoutPanel.Controls.Add(splitter1);
      layoutPanel.Controls.Add(layoutLeftPanel);
      layoutPanel.Dock = DockStyle.Fill;
      layoutPanel.Location = new System.Drawing.Point(0, 0);
      layoutPanel.Name = "layoutPanel";
      layoutPanel.Size = new System.Drawing.Size(1223, 691);
      layoutPanel.TabIndex = 7;
      //
      // panel1
      //
      panel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      panel1.Controls.Add(layoutRightInternalPanel);
      panel1.Dock = DockStyle.Fill;
      panel1.Location = new System.Drawing.Point(347, 0);
      panel1.Name = "panel1";
      panel1.Size = new System.Drawing.Size(876, 691);
      panel1.TabIndex = 10;
      //
      // layoutRightInternalPanel
      //
      layoutRightInternalPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      layoutRightInternalPanel.Controls.Add(rightPanel);
      layoutRightInternalPanel.Dock = DockStyle.Fill;
      layoutRightInternalPanel.Location = new System.Drawing.Point(0, 0);
      layoutRightInternalPanel.Name = "layoutRightInternalPanel";
      layoutRightInternalPanel.Size = new System.Drawing.Size(876, 691);
      layoutRightInternalPanel.TabIndex = 1;
      //
      // rightPanel
      //
      rightPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      rightPanel.Dock = DockStyle.Fill;
      rightPanel.Location = new System.Drawing.Point(0, 0);
      rightPanel.Name = "rightPanel";
      rightPanel.Size = new System.Drawing.Size(876, 691);
      rightPanel.TabIndex = 11;
      //
      // splitter1
      //
      splitter1.Location = new System.Drawing.Point(341, 0);
      splitter1.Name = "splitter1";
      splitter1.Size = new System.Drawing.Size(6, 691);
      splitter1.TabIndex = 9;
      splitter1.TabStop = false;
      //
      // layoutLeftPanel
      //
      layoutLeftPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      layoutLeftPanel.Controls.Add(layoutLeftInternalPanel);
      layoutLeftPanel.Dock = DockStyle.Left;
      layoutLeftPanel.Location = new System.Drawing.Point(0, 0);
      layoutLeftPanel.Name = "layoutLeftPanel";
      layoutLeftPanel.Size = new System.Drawing.Size(341, 691);
      layoutLeftPanel.TabIndex = 7;
      //
      // layoutLeftInternalPanel
      //
      layoutLeftInternalPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      layoutLeftInternalPanel.Controls.Add(treePanel);
      layoutLeftInternalPanel.Dock = DockStyle.Fill;
      layoutLeftInternalPanel.Location = new System.Drawing.Point(0, 0);
      layoutLeftInternalPanel.Name = "layoutLeftInternalPanel";
      layoutLeftInternalPanel.Size = new System.Drawing.Size(341, 691);
      layoutLeftInternalPanel.TabIndex = 1;
      //
      // treePanel
      //
      treePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      treePanel.Dock = DockStyle.Fill;
      treePanel.Location = new System.Drawing.Point(0, 0);
      treePanel.Name = "treePanel";
      treePanel.Size = new System.Drawing.Size(341, 691);
      treePanel.TabIndex = 0;
      //
      // imageCollectionView24
      //
      imageCollectionView24.ImageSize = new System.Drawing.Size(24, 24);
      //
      // defaultLookAndFeel
      //
      defaultLookAndFeel.LookAndFeel.SkinName = "The Asphalt World";
      //
      // defaultBarAndDockingController1
      //
      defaultBarAndDockingController1.Controller.PropertiesBar.ScaleIcons = false;
      //
      // MainForm
      //
      AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(1223, 691);
      Controls.Add(contentPanel);
      Name = "MainForm";
      Text = "Просмотр папок";
      ((System.ComponentModel.ISupportInitialize)contentPanel).EndInit();
      contentPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)layoutPanel).EndInit();
      layoutPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)panel1).EndInit();
      panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)layoutRightInternalPanel).EndInit();
      layoutRightInternalPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)rightPanel).EndInit();
      ((System.ComponentModel.ISupportInitialize)layoutLeftPanel).EndInit();
      layoutLeftPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)layoutLeftInternalPanel).EndInit();
      layoutLeftInternalPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)treePanel).EndInit();
      ((System.ComponentModel.ISupportInitialize)imageCollectionView16).EndInit();
      ((System.ComponentModel.ISupportInitialize)imageCollectionView24).EndInit();
      ResumeLayout(false);
    }

    #endregion


    AppInfrastructure _infr;

    public MainForm()
    {
      InitializeComponent();
      _infr = AppInfrastructure.Instance;
      // Replaces the designer's 1223x691 client size with a larger outer size.
      Size = new System.Drawing.Size(1400, 800);
    }


    #region Message

    SSH.Eula.Messaging.Listener _listener;

    #endregion


    #region Overrides

    protected override void OnLoad(EventArgs e)
    {
      Utils.ConsoleWriteLine("MainForm OnLoad beg", true);

      base.OnLoad(e);

      _infr.OnMainFormLoad (this);

      Text = string.Format ("Просмотр папок телепараметров | {0}", _infr.CommandLineArgs.ConnectionString);
      var treeController = _infr.EnsureFolderTreeController();
      UI.Folders.Tree.View treeView = treeController.View;
      ShowViews (false, treeView, treeController.EnsureFolderViewController().View);

      UpdateTools();


      // The listener is created only after the views are shown.
      _listener = new SSH.Eula.Messaging.Listener (_infr.CommandLineArgs.AppInstanceKey);
      _listener.RegisterChannel();
      _listener.MessageReceived += listener_MessageReceived;

      // Set last, after the views and the listener are in place.
      _infr.MainFormLoaded = true;
    }

    void listener_MessageReceived(object sender, SSH.Eula.Messaging.MessageEventArgs e)
    {
      // Only Param 0 is handled; any other value is ignored.
      switch (e.Param)
      {
        case 0:
          ForwardForm();
          break;
      }
    }

    #region ForwardFormHelper

    void ForwardForm()
    {
      this.Activate();

      SSH.Eula.Util.Win32.WinApi.SetForegroundWindow(Handle);

      if (WindowState == System.Windows.Forms.FormWindowState.Minimized)
        WindowState = System.Windows.Forms.FormWindowState.Normal;
    }

    #endregion


    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      base.OnFormClosing(e);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      // Null when OnLoad never ran.
      if (_listener != null)
      {
        _listener.UnRegisterChannel();
      }
      _infr.OnClose();
      base.OnFormClosed(e);
    }

    #endregion



    #region Tools

    internal void UpdateTools()
    {
    }

    #endregion

    /// <summary>
    /// With isMono the tree goes straight into contentPanel in place of layoutPanel, and rightView
    /// is ignored; otherwise layoutPanel is put back and both panes are filled.
    /// </summary>
    public void ShowViews(bool isMono, Control treeView, Control rightView)
    {
      if(isMono)
      {
        SetControl (contentPanel, treeView);
      }
      else
      {
        SetControl (contentPanel, layoutPanel);
        SetControl (treePanel, treeView);
        SetControl (rightPanel, rightView);
      }
    }

    static void SetControl(Control host, Control content)
    {
      // Returns early when content is already the host's only child, so it is not removed and
      // added again.
      if (host.Controls.Count == 1 && object.ReferenceEquals (content, host.Controls[0]))
      {
        return;
      }

      host.Controls.Clear();
      // Null content leaves the host empty.
      if (content != null)
      {
        content.Dock = DockStyle.Fill;
        host.Controls.Add (content);
      }
    }
  }
}
