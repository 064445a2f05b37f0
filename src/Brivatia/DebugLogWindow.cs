/*
 * Keeps a capped list of log lines and shows a scrollable, filtered window of them in a legacy
 * Text and/or a TextMeshPro label. AddNewLine appends and redraws; UpdateDisplay filters by the
 * space-separated include and exclude terms, then writes up to maxLinesToDisplay lines starting at
 * CurrentTopLineIndex. Buttons and the scrollbar move that top index, and each manual move clears
 * autoFollowEnd, so the view stops jumping to the newest lines until End is pressed. Update polls
 * the filter fields, redraws when a filter or the line count changes, and carries out a pending
 * clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace brivatia
{
    public class DebugLogWindow : MonoBehaviour
    {
        public float renderScaler = 1f;
        public Transform scaleTransform;
        public int maxLinesToDisplay = 20;

        public string include = "";
        public string exclude = "";

        public bool manualReset;
        int TotalLinesRemoved = 0;
        List<string> lines = new List<string>();

        public Text textUI;
        public TextMeshProUGUI textMesh;

        public InputField includeUI;
        public InputField excludeUI;
        public Scrollbar scrollBar;

        /// <summary>
        /// Storage cap: adding the 65th line drops the oldest and bumps TotalLinesRemoved, so the
        /// shown numbers keep counting from the first line ever added.
        /// </summary>
        const int MaxLinesStored = 64;
        int CurrentTopLineIndex = 0;

        int LineTotal
        {
            get
            {
                return lines.Count;
            }
        }
        public void OnClickUp()
        {
            if (CurrentTopLineIndex>0)
            {
                CurrentTopLineIndex--;
                UpdateDisplay();
                SetScrollBarValueFromLine();
            }
            autoFollowEnd = false;
        }
        public void OnClickDown()
        {
            // Down can move until only the last line is at the top, further than SetAtEnd goes.
            if (CurrentTopLineIndex < LineTotal-1)
            {
                CurrentTopLineIndex++;
                UpdateDisplay();
                SetScrollBarValueFromLine();
            }
            autoFollowEnd = false;
        }
        public void OnClickStart()
        {
            CurrentTopLineIndex = 0;
            UpdateDisplay();
            SetScrollBarValueFromLine();
            autoFollowEnd = false;

        }
        void SetAtEnd()
        {
            // Brings the last page into view: 30 lines with 20 shown gives top index 10, and 5
            // lines gives 0.
            CurrentTopLineIndex = Mathf.Clamp(LineTotal - maxLinesToDisplay, 0, LineTotal - 1);
        }
        public void OnClickEnd()
        {
            SetAtEnd();
            autoFollowEnd = true;
            UpdateDisplay();
            SetScrollBarValueFromLine();
        }

        /// <summary>
        /// Setting scrollBar.value in code fires onValueChanged; this flag makes OnValueChanged
        /// skip those echoes, so they don't re-derive the line or clear autoFollowEnd.
        /// </summary>
        bool manuallySettingScrollBarInProgress = false;
        protected virtual void OnValueChanged(float value)
        {
            //Ignore if we're programatically setting the position
            if (manuallySettingScrollBarInProgress)
                return;
            SetLineFromScrollBar();
            UpdateDisplay();
            autoFollowEnd = false;

        }

        int MaxLinesToScroll()
        {
            if (LineTotal>maxLinesToDisplay)
            {
                return LineTotal-maxLinesToDisplay;
            }
            return 0;
        }
        void SetLineFromScrollBar()
        {
            if (scrollBar)
            {
                int line = (int)(scrollBar.value * MaxLinesToScroll());
                CurrentTopLineIndex = line;
            }

        }

        void SetScrollBarValueFromLine()
        {
            if (scrollBar)
            {
                float new_value = 0f;
                int max_line_to_scroll = MaxLinesToScroll();
                if (LineTotal>max_line_to_scroll)
                {
                    if (CurrentTopLineIndex >= max_line_to_scroll)
                    {
                        new_value = 1f;
                    }
                    else
                    {
                        new_value = (float)CurrentTopLineIndex / max_line_to_scroll;
                    }

                }
                manuallySettingScrollBarInProgress = true;
                scrollBar.value = new_value;
                manuallySettingScrollBarInProgress = false;
            }

        }


        void Start()
        {
            if (scrollBar)
            {
                scrollBar.onValueChanged.AddListener(OnValueChanged);
            }
        }

        private void Update()
        {
            //reapply input fields
            if (includeUI)
            {
                include = includeUI.text;
            }
            if (excludeUI)
            {
                exclude = excludeUI.text;
            }

            if (textUI)
            {
                // Text is shown only when the debug manager's output flag and the global debug
                // flag are both on.
                bool isActive = DebugManager.singleton.DebugOutputEnabled && DebugManager.IsDebugEnabled;
                if (isActive!=textUI.gameObject.activeSelf)
                    textUI.gameObject.SetActive(isActive);
                if (scaleTransform)
                {
                    scaleTransform.localScale = new Vector3(renderScaler, renderScaler, renderScaler);
                }
            }


            bool should_recalc = false;
            int current_hash = CalcHash();
            // Only the filter strings' lengths feed the hash, so include "abc" with exclude "de"
            // gives 3002. A changed line count also triggers a redraw, which re-pins the view to
            // the end when following.
            if (current_hash!=lastHash || lastTotal!=LineTotal)
            {
                lastHash = current_hash;
                lastTotal = LineTotal;
                if (autoFollowEnd)
                {
                    SetAtEnd();
                    SetScrollBarValueFromLine();
                }
                should_recalc = true;
            }
            if (manualReset)
            {
                manualReset = false;
                // Clearing happens here, a frame later, because ClearAllContents only sets
                // manualReset.
                lines.Clear();
                should_recalc = true;
            }

            if (should_recalc)
                UpdateDisplay();
        }
        int lastHash = 0;
        bool autoFollowEnd = true;
        int lastTotal = -1;

        int CalcHash()
        {
            return include.Length * 1000 + exclude.Length;
        }
        public void AddNewLine(string text)
        {
            if (lines.Count >= MaxLinesStored)
            {
                lines.RemoveAt(0);
                TotalLinesRemoved++;
            }
            lines.Add(text);
            UpdateDisplay();
        }
        bool AnyMatch(string text, List<string> options)
        {
            foreach (var option in options)
            {
                if (text.Contains(option))
                    return true;
            }
            return false;
        }

        void UpdateDisplay()
        {
            int first_line_to_show = CurrentTopLineIndex;
            var show_all_lines = lines;

            //Find if any
            bool has_includes = !string.IsNullOrEmpty(include);
            bool has_excludes = !string.IsNullOrEmpty(exclude);

            if (has_includes || has_excludes)
            {
                List<string> include_options = new List<string>();
                // Terms are split on spaces with empty entries dropped, so "a  b" gives two terms.
                include_options.AddRange(include.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

                List<string> exclude_options = new List<string>();
                exclude_options.AddRange(exclude.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

                List<string> filtered = new List<string>();

                for (int i=0;i < lines.Count;i++)
                {
                    string text = lines[i];
                    // Exclusion is checked first, so a line matching both lists is hidden; when
                    // includes are set, a line must contain at least one include term. Both checks
                    // are case-sensitive substring tests.
                    if (has_excludes && AnyMatch(text, exclude_options))
                        continue;
                    if (has_includes && !AnyMatch(text, include_options))
                        continue;
                    filtered.Add(text);
                }
                show_all_lines = filtered;
                if (autoFollowEnd)
                {
                    // While following, the top line is recomputed from the filtered count so the
                    // newest matches stay in view.
                    first_line_to_show = Mathf.Max(filtered.Count - maxLinesToDisplay, 0);
                    CurrentTopLineIndex = first_line_to_show;
                }
            }
            //First attempt - spell it out and limit to first few lines
            string result = "";
            for (int i = 0; i < maxLinesToDisplay; i++)
            {
                int index = i + first_line_to_show;
                if (index < 0 || index >= show_all_lines.Count)
                    continue;
                // The shown number is the list index plus the lines dropped, padded to three
                // digits: index 5 after 10 drops reads [015]. With a filter active, the index
                // counts within the filtered list.
                result += string.Format("[{0:D3}] {1}\n", index+TotalLinesRemoved,show_all_lines[index]);
            }
            if (textUI)
            {
                textUI.text = result;
            }
            if (textMesh)
            {
                textMesh.text = result;
            }
        }

        public void  ClearAllContents()
        {
            manualReset = true;
        }
    }
}
