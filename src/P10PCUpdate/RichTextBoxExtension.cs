/*
 * Extension methods that write colored text into a rich text box or set it on a label.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace P10PCUpdate
{
    /// <summary>
    /// 富文本框拓展方法
    /// </summary>
    public static class RichTextBoxExtension
    {
        /// <summary>
        /// 彩色文本追加方法
        /// </summary>
        public static void AppendTextColorful(this RichTextBox rtBox, string text, Color color, bool addNewLine = true)
        {
            if (addNewLine)
            {
                text += Environment.NewLine;
            }

            // An empty selection at the end makes the SelectionColor set next apply to the text
            // appended there.
            rtBox.SelectionStart = rtBox.TextLength;
            rtBox.SelectionLength = 0;

            rtBox.SelectionColor = color;
            rtBox.AppendText(text);
            // Restoring ForeColor keeps later plain appends from inheriting this color.
            rtBox.SelectionColor = rtBox.ForeColor;
        }
        /// <summary>
        /// 彩色文本设置方法
        /// </summary>
        public static void AppendTextColorful(this Label rtLable, string text, Color color)
        {
            rtLable.ForeColor = color;
            rtLable.Text = text;
        }
    }
}
