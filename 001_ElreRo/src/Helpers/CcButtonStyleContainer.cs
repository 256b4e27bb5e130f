/*
 * Maps each of four button states to a background style and a text style, each taken from eight
 * settable properties. Both lookups go through PrepareMaps, which builds each dictionary on the
 * first call from the property values at that moment. Setting a style property after the first
 * lookup therefore does not change what is returned.
 */
using System.Collections.Generic;
using System.Windows;
using ElreRo.Enums;

namespace ElreRo.Helpers
{
    public class CcButtonStyleContainer
    {
        private Dictionary<CcButtonState, Style> _backgroundMap;
        private Dictionary<CcButtonState, Style> _textMap;

        public Style BackGround { get; set; }
        public Style BackGroundOver { get; set; }
        public Style BackGroundDown { get; set; }
        public Style BackGroundDisabled { get; set; }

        public Style Text { get; set; }
        public Style TextOver { get; set; }
        public Style TextDown { get; set; }
        public Style TextDisabled { get; set; }

        public Style GetTextStyleFor(CcButtonState state)
        {
            PrepareMaps();
            // Only the four states added in PrepareMaps are keys, so any other CcButtonState value
            // makes the indexer throw KeyNotFoundException; an unset style property is stored and
            // returned as null.
            return _textMap[state];
        }

        public Style GetBackgroundStyleFor(CcButtonState state)
        {
            PrepareMaps();
            return _backgroundMap[state];
        }

        /// <summary>
        /// Each map is filled once, when it is still null; the properties are read at that moment
        /// and never again.
        /// </summary>
        private void PrepareMaps()
        {
            if (_backgroundMap == null)
            {
                _backgroundMap = new Dictionary<CcButtonState, Style>()
                {
                    {CcButtonState.MouseExited, this.BackGround},
                    {CcButtonState.MouseOver, this.BackGroundOver},
                    {CcButtonState.MouseDown, this.BackGroundDown},
                    {CcButtonState.Disabled, this.BackGroundDisabled},
                };
            }

            if (_textMap == null)
            {
                _textMap = new Dictionary<CcButtonState, Style>()
                {
                    {CcButtonState.MouseExited, this.Text},
                    {CcButtonState.MouseOver, this.TextOver},
                    {CcButtonState.MouseDown, this.TextDown},
                    {CcButtonState.Disabled, this.TextDisabled},
                };
            }
        }
    }
}
