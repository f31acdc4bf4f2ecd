using ARM;
using Common;
using System;
using System.Linq;

namespace MailServer.Dispatcher
{
    /// <summary>
    /// Upload mode values sent to the service: new creates records, update replaces earlier ones.
    /// </summary>
    internal static class GarPokUploadType
    {
        /// <summary>
        /// Будут создаваться новые данные. (Новые операции)
        /// </summary>
        public static string New = "new";

        /// <summary>
        /// Будут обновляться старые данные. (Исправленный файл)
        /// </summary>
        public static string Update = "update";
    }

    internal class GarPokResult
    {
        public int id = default;
        public string status = default;
        public string message = default;
        public int operation_id = default;

        /// <summary>
        /// Ответ [200] { ... }
        /// </summary>
        public GarPokResult() { }
        /// <summary>
        /// Ответ [400] { status, message }
        /// </summary>
        public GarPokResult(string jsonResult) { }

        public bool IsOk
        {
            // Status is compared trimmed and lowercased; the first accepted word is written in
            // Cyrillic letters.
            get => !string.IsNullOrEmpty(status) && new[] { "ок", "ok", "success" }.Contains(status.Trim().ToLower());
        }

        public bool IsWaiting
        {
            // Compared trimmed but case-sensitively, unlike IsOk.
            get => !string.IsNullOrEmpty(status) && status.Trim() == "wait";
        }
    }
}
