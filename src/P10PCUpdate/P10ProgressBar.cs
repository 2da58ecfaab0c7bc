/*
 * Draws a progress bar itself instead of using the system look. First the back image, or light
 * gray when none is set, fills the whole client area. Then the fore image, or plain green, fills a
 * left part whose width is Value divided by Maximum.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace P10PCUpdate
{
    public class P10ProgressBar : ProgressBar
    {
        private System.ComponentModel.IContainer components;

        public Image BackImage { get; set; }
        public Image ForeImage { get; set; }

        public P10ProgressBar()
        {
            InitializeComponent();
            // UserPaint sends painting through OnPaint below, so the images replace the default
            // system drawing.
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            Rectangle rect = ClientRectangle;
            g.Clear(Color.Transparent);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.CompositingMode = CompositingMode.SourceOver;

            // 背景图
            if (BackImage != null)
            {
                g.DrawImage(BackImage, rect);
            }
            else
            {
                using (Brush bFore = new SolidBrush(Color.LightGray))
                {
                    g.FillRectangle(bFore, rect);
                }
            }

            // 前景图
            if (ForeImage != null)
            {
                // Fraction of the bar to fill: Value 30 of Maximum 120 gives 0.25, and the float
                // cast stops integer division from rounding this to 0.
                float persent = (float)Value / Maximum;

                int rectWidth = (int)(rect.Width * persent);

                // The same fraction crops the fore image from its left edge rather than squeezing
                // the whole image. For example, at 0.25 the 100 leftmost pixels of a 400-pixel
                // image are drawn into the first 50 pixels of a 200-pixel bar.
                int imageWidth = (int)(ForeImage.Width * persent);
                Rectangle sourceRect = new Rectangle(0, 0, imageWidth, ForeImage.Height);
                Rectangle targetRect = new Rectangle(rect.X, rect.Y, rectWidth, rect.Height);
                g.DrawImage(ForeImage, targetRect, sourceRect, GraphicsUnit.Pixel);
            }
            else
            {
                // 无前景图时用纯色绘制进度
                int rectWidth = (int)(rect.Width * ((float)Value / Maximum));
                using (Brush bFore = new SolidBrush(Color.Green))
                {
                    g.FillRectangle(bFore, 0, 0, rectWidth, rect.Height);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
