/*
 * Shows a completion hint in a second text box, Back, next to the editable Front. While text is
 * typed, the hint is the first sorted suggestion that starts with it; when the box is empty, the
 * hint comes from earlier commands. Up and Down move a shared offset through whichever list
 * applies, and Tab copies the hint into Front.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Linq;

namespace IxneNix
{
    public partial class SuggestionsTextBox : UserControl
    {
        private string text;

        public string Text
        {
            get { return Front.Text; }
            set { text = value; Front.Text = value; }
        }
        public SuggestionsTextBox()
        {
            InitializeComponent();
            Front.TextChanged += Front_TextChanged;
            Front.KeyDown += Front_KeyDown;
            // The Preview event runs before Front's own handling of the key, so Tab can be marked
            // handled here.
            Front.PreviewKeyDown += Front_PreviewKeyDown;
        }

        private List<string> Suggestions = new List<string>();
        /// <summary>
        /// -1 means no entry is chosen yet. UpdateBackText moves it by each step and wraps it into
        /// the current list.
        /// </summary>
        private int SuggestionListOffset = -1;

        private List<string> PreviousCommands = new List<string>();
        public void AddPreviousCommand(string command)
        {
            // Removing any existing copy keeps each command once, with the most recent at the end,
            // which is where Up from an empty box lands first.
            if (PreviousCommands.IndexOf(command) != -1)
            {
                PreviousCommands.RemoveAt(PreviousCommands.IndexOf(command));
            }
            PreviousCommands.Add(command);
        }

        private void Front_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                UpdateBackText(-1);
            }
            else if (e.Key == Key.Down)
            {
                UpdateBackText(1);
            }
            else if (e.Key == Key.Back)
            {
                UpdateBackText(0);
            }
            else if (e.Key == Key.Tab)
            {
                if (Back.Text != "")
                {
                    Front.Text = Back.Text;
                    Front.CaretIndex = Front.Text.Length;
                    // Tab is marked handled only when there is a hint to accept. With no hint, Tab
                    // keeps its normal behaviour.
                    e.Handled = true;
                }
            }
        }

        private void Front_KeyDown(object sender, KeyEventArgs e)
        {
        }

        public void AddSuggestions(IEnumerable<string> suggestions)
        {
            foreach (string s in suggestions)
            {
                Suggestions.Add(s);
            }
            // Each batch is re-sorted, so prefix matches come out in order. Duplicates are kept.
            Suggestions = Suggestions.OrderBy(s => s).ToList();
        }


        private void UpdateBackText(int offset)
        {
            // With an empty box, no key but Up or Down, Up from the first entry, or Down from
            // the last earlier command clears the suggestion and resets the offset to -1.
            if (offset == 0 && Front.Text.Length == 0 || offset == -1 && Front.Text.Length == 0 && SuggestionListOffset == 0 || offset == 1 && Front.Text.Length == 0 && SuggestionListOffset == PreviousCommands.Count - 1)
            {
                SuggestionListOffset = -1;
                Back.Text = "";
            }
            else
            {
                Front.Foreground = new SolidColorBrush(Colors.White);
                SuggestionListOffset += offset;
                List<string> suggestionsList = (Front.Text.Length == 0) ? PreviousCommands : Suggestions.FindAll(s => s.IndexOf(Front.Text) == 0);
                if (suggestionsList.Count > 0)
                {
                    // A negative offset wraps to the end when stepping up and to the start
                    // otherwise. For example, -1 plus -1 gives -2, which becomes Count - 1.
                    if (SuggestionListOffset < 0)
                    {
                        if (offset < 0)
                        {
                            SuggestionListOffset = suggestionsList.Count - 1;
                        }
                        else
                        {
                            SuggestionListOffset = 0;
                        }
                    }
                    // The modulo wraps past the end: with 3 matches, Down from index 2 gives 3 % 3
                    // = 0.
                    SuggestionListOffset = SuggestionListOffset % suggestionsList.Count;
                    string nextSuggestion = suggestionsList[SuggestionListOffset];
                    Back.Text = nextSuggestion;
                }
                else
                {
                    Back.Text = "";
                    // The offset is set to 0 here, not -1, so the next step counts from 0.
                    SuggestionListOffset = 0;
                }
                
            }
        }

        // Update Back Text
        private void Front_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit refilters with a step of 0, so a set offset is kept and an unset one
            // becomes 0, showing the first match.
            UpdateBackText(0);
        }

    }
}
