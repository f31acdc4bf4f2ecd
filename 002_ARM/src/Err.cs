using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// Вывод сообщений об ошибках
    /// </summary>
    public static class Err
    {
        /// <summary>
        /// Вывод сообщения об ошибке (расширенный)
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="err">Сообщение</param>
        /// <param name="detail">Подробности</param>
        /// <param name="showFullStack">Отображать полный стэк</param>
        public static void ShowError(string title, string err, string detail, bool showFullStack)
        {
            // In service mode no dialog is shown at all, so the error is silently dropped rather
            // than blocking a windowless process.
            if (!MainVar.isService)
            {
                Form errForm = new ErrForm(title, err, detail, showFullStack);
                // Owning the dialog by the main form keeps it above that window while it is modal.
                errForm.Owner = MainVar.mainForm;
                errForm.ShowDialog();
            }
        }

        /// <summary>
        /// Вывод сообщения об ошибке
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="err">Сообщение</param>
        /// <param name="detail">Подробности</param>
        public static void ShowError(string title, string err, string detail)
        {
            // Overloads without the flag always show the full stack.
            ShowError(title, err, detail, true);
        }

        /// <summary>
        /// Вывод сообщения об ошибке
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="err">Сообщение</param>
        public static void ShowError(string title, string err)
        {
            ShowError(title, err, "");
        }


        /// <summary>
        /// Вывод сообщения об ошибке
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="err">Сообщение</param>
        /// <param name="showFullStack">Отображать полный стэк</param>
        public static void ShowError(string title, string err, bool showFullStack)
        {
            ShowError(title, err, "", showFullStack);
        }

        /// <summary>
        /// Вывод сообщения об ошибке
        /// </summary>
        /// <param name="err">Сообщение</param>
        public static void ShowError(string err)
        {
            // The title falls back to the shared localized error caption.
            ShowError(Properties.CommonResource.cError, err, "");
        }
    }
}
