// Replacement for the maker's shared VelmeTro code: the logger wrapper and the shared menu page.
using BoneLib.BoneMenu;
using MelonLoader;
using UnityEngine;

namespace VelmeTro.Logging
{
    public enum LogLevel { Info, Error }

    public class LoggerInstance
    {
        private readonly MelonLogger.Instance _logger;

        public LoggerInstance(MelonLogger.Instance logger) => _logger = logger;

        public void Log(string text, LogLevel level)
        {
            if (level == LogLevel.Error) _logger.Error(text);
            else _logger.Msg(text);
        }
    }
}

namespace VelmeTro.BONELAB.BoneMenu
{
    public static class Menu
    {
        private static Page _mainPage;

        /// <summary>
        /// One page under Root that every VelmeTro mod shares.
        /// </summary>
        public static Page MainPage => _mainPage ??= Page.Root.CreatePage("VelmeTro", new Color(1f, 1f, 1f));
    }

    public static class PageExtensions
    {
        /// <summary>
        /// A float element bound to a preference: each change stores the value and saves the category.
        /// </summary>
        public static FloatElement CreateFloatPreference(this Page page, string name, Color color, float increment, float minValue,
            float maxValue, MelonPreferences_Entry<float> entry, MelonPreferences_Category category) =>
            page.CreateFloat(name, color, entry.Value, increment, minValue, maxValue, value =>
            {
                entry.Value = value;
                category.SaveToFile(false);
            });
    }
}
