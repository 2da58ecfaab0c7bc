/*
 * Example: the P10PCUpdate and UniversalTombLauncher controls in one window. A form without a
 * close box holds an image progress bar, a colour progress bar, a RichTextBox and a Label filled
 * through AppendTextColorful; AutoSizeFormClass rescales the controls when the window is resized.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using P10PCUpdate;
using UniversalTombLauncher.Forms.Bases;

namespace WinFormsControls
{
	public class ExampleForm : FormNoCloseButton
	{
		private readonly AutoSizeFormClass autoSize = new AutoSizeFormClass();
		private readonly P10ProgressBar imageBar = new P10ProgressBar();
		private readonly P10ProgressBar colourBar = new P10ProgressBar();
		private readonly RichTextBox log = new RichTextBox();
		private readonly Label status = new Label();
		private readonly Timer timer = new Timer();

		public ExampleForm()
		{
			Text = "P10PCUpdate / UniversalTombLauncher";
			ClientSize = new Size(420, 260);

			imageBar.SetBounds(10, 10, 400, 24);
			// Images larger than the bar: libgdiplus draws an image of exactly the bar's size black on screen.
			imageBar.BackImage = Filled(800, 48, Color.DimGray);
			imageBar.ForeImage = Filled(800, 48, Color.Orange);
			colourBar.SetBounds(10, 44, 400, 24);
			log.SetBounds(10, 78, 400, 120);
			status.SetBounds(10, 206, 300, 20);
			Button close = new Button { Text = "Close" };
			close.SetBounds(320, 204, 90, 24);
			close.Click += delegate { Close(); };
			Controls.AddRange(new Control[] { imageBar, colourBar, log, status, close });

			autoSize.controllInitializeSize(this);
			Resize += delegate { autoSize.controlAutoSize(this); };

			timer.Interval = 200;
			timer.Tick += delegate { Step(); };
			timer.Start();
		}

		private void Step()
		{
			if (imageBar.Value >= imageBar.Maximum)
			{
				timer.Stop();
				log.AppendTextColorful("Done.", Color.Green);
				status.AppendTextColorful("Complete", Color.Green);
				return;
			}
			imageBar.Value += 10;
			colourBar.Value = imageBar.Value;
			log.AppendTextColorful("Downloaded " + imageBar.Value + "%", imageBar.Value % 20 == 0 ? Color.Blue : Color.Red);
			status.AppendTextColorful("Updating... " + imageBar.Value + "%", Color.DarkOrange);
		}

		private static Bitmap Filled(int width, int height, Color color)
		{
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(color);
			return bitmap;
		}

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new ExampleForm());
		}
	}
}
