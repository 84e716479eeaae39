namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// テキスト検出の対象言語の名前 (the language codes the text detectors take).
    /// </summary>
    public static class LanguageName
    {
        public const string English = "en";
        public const string Japanese = "ja";
    }
}
