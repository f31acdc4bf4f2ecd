using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using System;

namespace ARM
{
    /// <summary>
    /// Контрол по вводу данных
    /// </summary>
    public static class InputControl
    {
        /// <summary>
        /// Создает мини форму для ввода только строки (значения) и возвращает его ввиде 
        /// DialogResult в функцию, а окончательно строка (значение) в ref аргументе value
        /// </summary>
        /// <param name="title">Имя открываемой миниформы</param>
        /// <param name="promptText">Наименование поля параметра</param>
        /// <param name="value">Строка (значение) поля для ввода</param>
        /// <returns>Возвращает результат DialogResult(А в ref value параметре, возвращается наименование параметра из поля ввода)</returns>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            // Builds the modal prompt in code; the value is passed in and returned through the ref
            // parameter.
            KryptonForm form = new ComponentFactory.Krypton.Toolkit.KryptonForm();

            KryptonLabel label = new KryptonLabel();
            KryptonTextBox textBox = new KryptonTextBox();
            KryptonButton buttonOk = new KryptonButton();
            KryptonButton buttonCancel = new KryptonButton();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";

            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            label.SetBounds(9, 15, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 25);
            buttonCancel.SetBounds(309, 72, 75, 25);

            // Label auto-sizing lets a long prompt widen the form below.
            label.AutoSize = true;
            textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            // The size is set before adding controls so the anchors are measured against it, then
            // only the width is adjusted.
            form.ClientSize = new System.Drawing.Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // The width is at least 300 and grows to fit the label plus a 10 pixel margin.
            form.ClientSize = new System.Drawing.Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // Enter maps to OK and Escape to Cancel.
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            // The text is written back even on Cancel; callers must check the result.
            value = textBox.Text;
            return dialogResult;
        }
    }
}
