/*
 * Holds one line of the release notes and its category, parsed from a description string of the
 * form category:text.
 */
using Caliburn.Micro;
using EvriLix.Data.Enums;
using System;

namespace EvriLix.UpdateReleaseNotes.ViewModels
{
    public class ReleaseNoteViewModel : Screen
    {
        private readonly static char[] _releaseNoteCategoryCharSeparator = { ':' };
        private const int EXPECTED_DESCRIPTION_SPLIT_COUNT = 2;
        private string _text;
        private ReleaseNoteType _releaseNoteType;

        public string Text
        {
            get => _text;
            set => Set(ref _text, value);
        }

        public ReleaseNoteType ReleaseNoteType
        {
            get => _releaseNoteType;
            set => Set(ref _releaseNoteType, value);
        }

        public ReleaseNoteViewModel(string text, ReleaseNoteType releaseNoteType)
        {
            Text = text;
            ReleaseNoteType = releaseNoteType;
        }

        public static ReleaseNoteViewModel GetReleaseNote(string description)
        {
            // Splits at the first colon only, so "Feature:Works: now" gives the category "Feature"
            // and the text "Works: now". The text is not trimmed, so a space after the colon is
            // kept.
            var split = description.Split(_releaseNoteCategoryCharSeparator, EXPECTED_DESCRIPTION_SPLIT_COUNT);

            // If description is not separated, string is treated as Feature
            if (split.Length < EXPECTED_DESCRIPTION_SPLIT_COUNT)
            {
                return new ReleaseNoteViewModel(description, ReleaseNoteType.Feature);
            }

            // Category names match ignoring case. A prefix that names no ReleaseNoteType member
            // still loses the text before the colon and falls back to Feature.
            bool hasParse = Enum.TryParse(split[0], true, out ReleaseNoteType type);

            return new ReleaseNoteViewModel(split[1], hasParse ? type : ReleaseNoteType.Feature);
        }
    }
}
