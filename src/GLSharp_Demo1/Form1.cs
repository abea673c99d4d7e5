/*
 * A Windows Forms window that shows one OpenGL demo scene at a time inside a GLSControl, with
 * menus to pick a scene, toggle full screen and toggle VSync. OnLoad must run before the menus are
 * used: it syncs the VSync item with the rendering context, installs the first scene and creates
 * the full-screen controller. Each scene handler swaps the control's RenderingScene for a newly
 * constructed scene and forces a redraw. The VSync item's CheckedChanged handler is the single
 * place that writes SwapInterval.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using GLSharp;
using GLSharp.Demo;

namespace GLSharp_Demo1
{
    public class Form1 : Form
    {
        /// <summary>
        /// Null until OnLoad assigns it, so the full-screen handler depends on OnLoad having
        /// already run.
        /// </summary>
        private GLSharp.FullScreenModeController screenModeController;

        public Form1()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Calling the base first raises the Load event before the form's own setup below.
            base.OnLoad(e);

            // VSync Menu
            this.vSyncToolStripMenuItem.Enabled = glsControl1.Context.SwapControlSupported;
            // SwapInterval is read only when the context supports swap control; otherwise the item
            // stays disabled and unchecked.
            if (this.vSyncToolStripMenuItem.Enabled)
            {
                // Turning Checked on fires CheckedChanged, which writes the interval back; for
                // example, a starting SwapInterval of 2 makes Checked true, and the handler then
                // sets it to 1. A starting value of 0 leaves Checked false and fires no event.
                this.vSyncToolStripMenuItem.Checked = glsControl1.Context.SwapInterval > 0;
            }

            // Select initialize scene
            glsControl1.RenderingScene = new TextSample();

            // Full Screen Mode Controller
            screenModeController = new FullScreenModeController(this);
            // The size the controller uses when it switches the display to full screen.
            screenModeController.FullScreenResolution = new Size(800, 600);

            // enable key event
            this.KeyPreview = true;
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void menuItemText_Click(object sender, EventArgs e)
        {
            // Select TextSample
            this.glsControl1.RenderingScene = new TextSample();
            // Refresh repaints at once. Every selection constructs a fresh scene, so returning to
            // a scene starts it from its initial state.
            this.glsControl1.Refresh();

        }

        private void menuItemSimpleTriangle_Click(object sender, EventArgs e)
        {
            // Select SimpleTriangleTest
            this.glsControl1.RenderingScene = new SimpleTriangleTest();
            this.glsControl1.Refresh();
        }

        private void menuItemTextureSample_Click(object sender, EventArgs e)
        {
            // Select TextureSample
            this.glsControl1.RenderingScene = new TextureSample();
            this.glsControl1.Refresh();
        }

        private void menuItemMQOViewre_Click(object sender, EventArgs e)
        {
            // Select MQOViewer
            this.glsControl1.RenderingScene = new MQOViewer();
            this.glsControl1.Refresh();
        }

        private void menuItemTextClock_Click(object sender, EventArgs e)
        {
            // Select TextClockScene
            this.glsControl1.RenderingScene = new TextClockScene();
            this.glsControl1.Refresh();
        }

        private void menuItemTessellation_Click(object sender, EventArgs e)
        {
            // Select TessellationSample
            this.glsControl1.RenderingScene = new TessellationSample();
            this.glsControl1.Refresh();
        }

        private void menuItemAnimation_Click(object sender, EventArgs e)
        {
            // Select AnimationSample
            this.glsControl1.RenderingScene = new AnimationSample();
            this.glsControl1.Refresh();
        }

        private void gLUQuadricsSampleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Select QuadricsSample
            this.glsControl1.RenderingScene = new QuadricsSample();
            this.glsControl1.Refresh();
        }

        private void fullScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Switches the mode on the default display device. The item's check mark flips by
            // itself through CheckOnClick, separately from this call.
            screenModeController.SwitchScreenMode(OpenTK.DisplayDevice.Default);
        }

        private void vSyncToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            // An interval of 1 waits for one vertical refresh per buffer swap, and 0 swaps without
            // waiting.
            if (this.vSyncToolStripMenuItem.Checked)
            {
                this.glsControl1.Context.SwapInterval = 1;
            }
            else
            {
                this.glsControl1.Context.SwapInterval = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit Dispose, not on the finalizer path
            // where disposing is false.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.sceneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemText = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSimpleTriangle = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemTextureSample = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemMQOViewre = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemTextClock = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemTessellation = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAnimation = new System.Windows.Forms.ToolStripMenuItem();
            this.gLUQuadricsSampleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.settingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fullScreenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vSyncToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.glsControl1 = new GLSharp.GLSControl();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // sceneToolStripMenuItem
            // 
            this.sceneToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemText,
            this.menuItemSimpleTriangle,
            this.menuItemTextureSample,
            this.menuItemMQOViewre,
            this.menuItemTextClock,
            this.menuItemTessellation,
            this.menuItemAnimation,
            this.gLUQuadricsSampleToolStripMenuItem});
            this.sceneToolStripMenuItem.Name = "sceneToolStripMenuItem";
            this.sceneToolStripMenuItem.Size = new System.Drawing.Size(55, 22);
            this.sceneToolStripMenuItem.Text = "Scene";
            // 
            // menuItemText
            // 
            this.menuItemText.Name = "menuItemText";
            this.menuItemText.Size = new System.Drawing.Size(203, 22);
            this.menuItemText.Text = "Text";
            this.menuItemText.Click += new System.EventHandler(this.menuItemText_Click);
            // 
            // menuItemSimpleTriangle
            // 
            this.menuItemSimpleTriangle.Name = "menuItemSimpleTriangle";
            this.menuItemSimpleTriangle.Size = new System.Drawing.Size(203, 22);
            this.menuItemSimpleTriangle.Text = "Simple Triangle";
            this.menuItemSimpleTriangle.Click += new System.EventHandler(this.menuItemSimpleTriangle_Click);
            // 
            // menuItemTextureSample
            // 
            this.menuItemTextureSample.Name = "menuItemTextureSample";
            this.menuItemTextureSample.Size = new System.Drawing.Size(203, 22);
            this.menuItemTextureSample.Text = "Texture Sample";
            this.menuItemTextureSample.Click += new System.EventHandler(this.menuItemTextureSample_Click);
            // 
            // menuItemMQOViewre
            // 
            this.menuItemMQOViewre.Name = "menuItemMQOViewre";
            this.menuItemMQOViewre.Size = new System.Drawing.Size(203, 22);
            this.menuItemMQOViewre.Text = "MQO Viewer";
            this.menuItemMQOViewre.Click += new System.EventHandler(this.menuItemMQOViewre_Click);
            // 
            // menuItemTextClock
            // 
            this.menuItemTextClock.Name = "menuItemTextClock";
            this.menuItemTextClock.Size = new System.Drawing.Size(203, 22);
            this.menuItemTextClock.Text = "3D Text Clock";
            this.menuItemTextClock.Click += new System.EventHandler(this.menuItemTextClock_Click);
            // 
            // menuItemTessellation
            // 
            this.menuItemTessellation.Name = "menuItemTessellation";
            this.menuItemTessellation.Size = new System.Drawing.Size(203, 22);
            this.menuItemTessellation.Text = "Tessellation";
            this.menuItemTessellation.Click += new System.EventHandler(this.menuItemTessellation_Click);
            // 
            // menuItemAnimation
            // 
            this.menuItemAnimation.Name = "menuItemAnimation";
            this.menuItemAnimation.Size = new System.Drawing.Size(203, 22);
            this.menuItemAnimation.Text = "Animation";
            this.menuItemAnimation.Click += new System.EventHandler(this.menuItemAnimation_Click);
            // 
            // gLUQuadricsSampleToolStripMenuItem
            // 
            this.gLUQuadricsSampleToolStripMenuItem.Name = "gLUQuadricsSampleToolStripMenuItem";
            this.gLUQuadricsSampleToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.gLUQuadricsSampleToolStripMenuItem.Text = "GLU Quadrics Sample";
            this.gLUQuadricsSampleToolStripMenuItem.Click += new System.EventHandler(this.gLUQuadricsSampleToolStripMenuItem_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sceneToolStripMenuItem,
            this.settingToolStripMenuItem,
            this.toolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(510, 26);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // settingToolStripMenuItem
            // 
            this.settingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fullScreenToolStripMenuItem,
            this.vSyncToolStripMenuItem});
            this.settingToolStripMenuItem.Name = "settingToolStripMenuItem";
            this.settingToolStripMenuItem.Size = new System.Drawing.Size(62, 22);
            this.settingToolStripMenuItem.Text = "Setting";
            // 
            // fullScreenToolStripMenuItem
            // 
            this.fullScreenToolStripMenuItem.CheckOnClick = true;
            this.fullScreenToolStripMenuItem.Name = "fullScreenToolStripMenuItem";
            this.fullScreenToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.fullScreenToolStripMenuItem.Text = "Full Screen";
            this.fullScreenToolStripMenuItem.Click += new System.EventHandler(this.fullScreenToolStripMenuItem_Click);
            // 
            // vSyncToolStripMenuItem
            // 
            this.vSyncToolStripMenuItem.CheckOnClick = true;
            this.vSyncToolStripMenuItem.Name = "vSyncToolStripMenuItem";
            this.vSyncToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.vSyncToolStripMenuItem.Text = "VSync";
            this.vSyncToolStripMenuItem.CheckedChanged += new System.EventHandler(this.vSyncToolStripMenuItem_CheckedChanged);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(70, 22);
            this.toolStripMenuItem1.Text = "Program";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // glsControl1
            // 
            this.glsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.glsControl1.Location = new System.Drawing.Point(0, 26);
            this.glsControl1.Name = "glsControl1";
            this.glsControl1.PixelFormat.AccumBits = ((byte)(0));
            this.glsControl1.PixelFormat.AlphaBits = ((byte)(8));
            this.glsControl1.PixelFormat.AuxBuffers = ((byte)(0));
            this.glsControl1.PixelFormat.ColorBits = ((byte)(32));
            this.glsControl1.PixelFormat.DepthBits = ((byte)(16));
            this.glsControl1.PixelFormat.DoubleBuffer = true;
            this.glsControl1.PixelFormat.PixelType = GLSharp.PfdPixelType.PFD_TYPE_RGBA;
            this.glsControl1.PixelFormat.StencilBits = ((byte)(0));
            this.glsControl1.PixelFormatAttribute.Acceleration = GLSharp.PFAAccelerationType.PFA_ACCLERATION_FULL;
            this.glsControl1.PixelFormatAttribute.SampleBuffers = 1;
            this.glsControl1.PixelFormatAttribute.Samples = 4;
            this.glsControl1.Size = new System.Drawing.Size(510, 479);
            this.glsControl1.TabIndex = 2;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(510, 505);
            this.Controls.Add(this.glsControl1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "GLSharp Sample";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem sceneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem menuItemText;
        private System.Windows.Forms.ToolStripMenuItem menuItemSimpleTriangle;
        private System.Windows.Forms.ToolStripMenuItem menuItemMQOViewre;
        private System.Windows.Forms.ToolStripMenuItem menuItemTextClock;
        private System.Windows.Forms.ToolStripMenuItem menuItemTessellation;
        private System.Windows.Forms.ToolStripMenuItem menuItemAnimation;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem menuItemTextureSample;
        private System.Windows.Forms.ToolStripMenuItem settingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fullScreenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vSyncToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gLUQuadricsSampleToolStripMenuItem;
        /// <summary>
        /// Fills the client area below the menu. Its pixel format asks for double-buffered 32-bit
        /// RGBA color with 8 alpha bits and a 16-bit depth buffer, plus full acceleration and
        /// 4-sample multisampling.
        /// </summary>
        private GLSControl glsControl1;

    }
}
