using System;
using System.IO;
using System.Runtime.CompilerServices;
using Belsarel.VI.Core.Logging;
using RoslynPad.Editor;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Opens a script file into a code editor and saves it back to the same file (the runtime
    /// evaluation's script editor).
    /// </summary>
    internal static class CodeEditorFiles
    {
        private static readonly ConditionalWeakTable<CodeTextEditor, string> FilePaths = new ConditionalWeakTable<CodeTextEditor, string>();

        public static void OpenFile(this CodeTextEditor editor, string filePath)
        {
            editor.Text = File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty;
            FilePaths.AddOrUpdate(editor, filePath);
        }

        /// <summary>
        /// False when the editor has no file or the file cannot be written.
        /// </summary>
        public static bool SaveFile(this CodeTextEditor editor)
        {
            if (!FilePaths.TryGetValue(editor, out var filePath))
            {
                return false;
            }

            try
            {
                File.WriteAllText(filePath, editor.Text);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogManager.Logger.Error("Failed to save the script.", ex);
                return false;
            }
        }
    }

    /// <summary>
    /// The OpenVINO CPU-side device names the runtime device lists offer.
    /// </summary>
    public static class CPUDevice
    {
        public const string KeyCPU = "CPU";
        public const string KeyGNA = "GNA";
        public const string KeyMKL = "MKL";
        public const string KeyAuto = "AUTO";
    }
}
