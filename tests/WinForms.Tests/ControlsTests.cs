/*
 * Tests WinForms controls by drawing or laying them out off screen, then checking pixels, bounds,
 * text colours and window styles. PaintedBar and NoCloseForm subclass the controls under test only
 * to reach their protected OnPaint and CreateParams. Filled builds solid test images, and Near
 * compares colours with a tolerance.
 */
using System.Drawing;
using System.Windows.Forms;
using P10PCUpdate;
using UniversalTombLauncher.Forms.Bases;
using Xunit;

namespace WinForms.Tests
{
	public class ControlsTests
	{
		class PaintedBar : P10ProgressBar
		{
			/// <summary>
			/// Calls OnPaint directly on a Graphics over a new bitmap, so the bar is rendered
			/// without ever being shown in a window.
			/// </summary>
			public Bitmap PaintBar()
			{
				Bitmap bitmap = new Bitmap(Width, Height);
				using (Graphics g = Graphics.FromImage(bitmap))
					OnPaint(new PaintEventArgs(g, ClientRectangle));
				return bitmap;
			}
		}

		static Bitmap Filled(int width, int height, Color color)
		{
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(color);
			return bitmap;
		}

		/// <summary>
		/// Each channel may differ by at most 7, which absorbs small colour shifts from drawing or
		/// scaling.
		/// </summary>
		static bool Near(Color a, Color b) => System.Math.Abs(a.R - b.R) < 8 && System.Math.Abs(a.G - b.G) < 8 && System.Math.Abs(a.B - b.B) < 8;

		[Fact]
		public void ProgressBarCropsTheForeImageToTheValue()
		{
			// The fore image is red for its first 200 px and yellow after: at 40 of 100 only its
			// red 40 % is drawn, into the first 80 px of the bar.
			Bitmap fore = Filled(500, 20, Color.Yellow);
			using (Graphics g = Graphics.FromImage(fore))
				g.FillRectangle(Brushes.Red, 0, 0, 200, 20);
			PaintedBar bar = new PaintedBar { Width = 200, Height = 20, Value = 40, BackImage = Filled(200, 20, Color.Blue), ForeImage = fore };
			Bitmap painted = bar.PaintBar();
			Assert.True(Near(painted.GetPixel(5, 10), Color.Red));
			// Pixels 76 and 84 sit 4 px either side of the 80 px edge where the cropped image
			// ends.
			Assert.True(Near(painted.GetPixel(76, 10), Color.Red));
			Assert.True(Near(painted.GetPixel(84, 10), Color.Blue));
			Assert.True(Near(painted.GetPixel(195, 10), Color.Blue));
		}

		[Fact]
		public void ProgressBarWithoutImagesFillsWithColour()
		{
			PaintedBar bar = new PaintedBar { Width = 200, Height = 20, Value = 40 };
			Bitmap painted = bar.PaintBar();
			// With no images set, the bar is expected to draw green up to 80 px and light gray
			// after it.
			Assert.True(Near(painted.GetPixel(76, 10), Color.Green));
			Assert.True(Near(painted.GetPixel(84, 10), Color.LightGray));
		}
	
		[Fact]
		public void AutoSizeRescalesControlsOnlyAfterRecording()
		{
			using (Form form = new Form { Width = 400, Height = 200 })
			{
				Button button = new Button { Left = 100, Top = 50, Width = 80, Height = 20 };
				form.Controls.Add(button);
				AutoSizeFormClass autoSize = new AutoSizeFormClass();
				form.Width = 800;
				// Called before controllInitializeSize, it must leave the button where it was,
				// even though the form doubled in width.
				autoSize.controlAutoSize(form);
				Assert.Equal(new Rectangle(100, 50, 80, 20), button.Bounds);

				form.Width = 400;
				autoSize.controllInitializeSize(form);
				form.Width = 600;
				form.Height = 400;
				// The recorded size is 400 by 200, so x values scale by 600/400 = 1.5 and y values
				// by 400/200 = 2. Left 100 becomes 150, top 50 becomes 100, and 80 by 20 becomes
				// 120 by 40.
				autoSize.controlAutoSize(form);
				Assert.Equal(new Rectangle(150, 100, 120, 40), button.Bounds);
			}
		}

		[Fact]
		public void AppendTextColorfulColoursOnlyTheAppendedRun()
		{
			using (RichTextBox box = new RichTextBox { ForeColor = Color.Black })
			{
				box.AppendTextColorful("first", Color.Red);
				box.AppendTextColorful("second", Color.Blue, false);
				// The Replace turns the box's \n breaks into Environment.NewLine. The expected
				// text has exactly one break between the two runs.
				Assert.Equal("first" + System.Environment.NewLine + "second", box.Text.Replace("\n", System.Environment.NewLine));
				box.Select(0, 5);
				Assert.Equal(Color.Red.ToArgb(), box.SelectionColor.ToArgb());
				// The last six characters are exactly "second".
				box.Select(box.TextLength - 6, 6);
				Assert.Equal(Color.Blue.ToArgb(), box.SelectionColor.ToArgb());
			}
			using (Label label = new Label { Text = "old" })
			{
				// On a Label the text is replaced rather than appended, and the colour applies to
				// the whole control.
				label.AppendTextColorful("new", Color.Red);
				Assert.Equal("new", label.Text);
				Assert.Equal(Color.Red, label.ForeColor);
			}
		}

		class NoCloseForm : FormNoCloseButton
		{
			public int Style => CreateParams.Style;
		}

		[Fact]
		public void FormNoCloseButtonDropsTheSystemMenu()
		{
			using (NoCloseForm form = new NoCloseForm())
				Assert.Equal(0, form.Style & 0x00080000);
		}
	}
}
