using System.Threading.Tasks;
using System.Windows.Forms;

namespace ARM
{
    public static class FormExtensions
    {
        /// <summary>
        /// Shows the form modally once the caller's async method has yielded to the message loop,
        /// and completes with its result.
        /// </summary>
        public static async Task<DialogResult> ShowDialogAsync(this Form form)
        {
            await Task.Yield();
            return form.ShowDialog();
        }
    }
}
