using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine;
using Ink.Runtime;

/// <summary>
/// Ranks ink knots against a typed query by their tags. Every query word is scored against the
/// location, person and item tags, and knots scoring zero are left out.
/// </summary>
public static class StorySearch
{
    // Basic structure for a searchable snippet
    public struct StorySnippet
    {
        public Story story;
        public string knotID;
        public string[] locationTags;
        public string[] personTags;
        public string[] itemTags;
        public int priority;
    }

    // Struct for search results
    public struct SearchResult
    {
        public StorySnippet snippet;
        public string[] highlightedWords;
        public float score;
    }

    // Special characters that we want to split on: periods, commas,
    // quotes, dashes and TAB characters.
    private static readonly char[] kDelimiterChars = new char[]
    {
        ' ', ',', '.', ':', '“', '"', '”', '\t'
    };

    // Threshold for Lavenshtein distance, how "close" a word has to
    // to be in order to be counted as a match.
    // Set to 1 to include similar common spelling errors, but not words that
    // are too different.
    private static readonly int kMaxLevenshteinDistance = 1;

    // Regex for getting lists of tags
    private static readonly Regex kTagListPattern = new Regex("((.+?)[,\\s]*?)+"); // ((.+?)[,\s]*?)+

    // Start color for highlighted words
    private static readonly string kHighlightStartTag1 = "<color=\"green\">";
    private static readonly string kHighlightStartTag2 = "<color=#88ff88>";

    // End tag for highlighted words
    private static readonly string kHighlightEndTag = "</color>";

    public static SearchResult[] Search(Story story, string query)
    {
        // Each knot name is also the path later handed to TagsForContentAtPath and
        // ChoosePathString.
        List<string> knots = story.GetAllKnots();

        string[] searchKeywords = PrepareQuery(query);
        List<SearchResult> results = new List<SearchResult>();
        for (int i = 0; i < knots.Count; ++i)
        {
            List<string> tags = story.TagsForContentAtPath(knots[i]);
            // Knots without tags can never match, so they are skipped before any parsing.
            if (tags == null) continue;
            
            StorySnippet snippet = new StorySnippet();
            snippet.story = story;
            snippet.knotID = knots[i];
            for (int j = 0; j < tags.Count; ++j)
            {
                // Tags are trimmed and lowercased first, so "Priority: 3" and "priority:3" are
                // read alike.
                string tag = tags[j].Trim().ToLower();
                if (tag.StartsWith("priority:")) {
                    // A priority that is not a whole number makes int.Parse throw, which aborts
                    // the whole search.
                    snippet.priority = int.Parse(tag.Replace("priority:", string.Empty).Trim());
                }

                // A tag line fills only the category it starts with. A second line with the same
                // prefix replaces the earlier list.
                ParseTagList(tag, "location:", ref snippet.locationTags);
                ParseTagList(tag, "persons:", ref snippet.personTags);
                ParseTagList(tag, "items:", ref snippet.itemTags);
            }

            // A word adds at most one hit per category, because ScoreWord returns on its first
            // close tag word.
            int score = 0;
            for (int j = 0; j < searchKeywords.Length; ++j) {
                string word = searchKeywords[j];
                score += ScoreWord(word, snippet.locationTags);
                score += ScoreWord(word, snippet.personTags);
                score += ScoreWord(word, snippet.itemTags);
            }

            if (score > 0) {
                SearchResult result = new SearchResult();
                result.snippet = snippet;
                result.score = score;
                results.Add(result);
            }
        }

        // Sorted highest first by score plus priority. Score 2 with priority 5 (7) ranks above
        // score 6 with priority 0 (6).
        results.Sort((SearchResult a, SearchResult b) => (int)(b.score + b.snippet.priority - (a.score + a.snippet.priority)));
        return results.ToArray();
    }

    /// <summary>
    /// Tag entries are split on the delimiters, so the query "house" can match the tag "old house".
    /// </summary>
    private static int ScoreWord(string word, string[] tags) {
        if (tags == null) return 0;
        for (int i = 0; i < tags.Length; ++i) {
            string tag = tags[i];
            string[] tagWords = Split(tag);
            for (int j = 0; j < tagWords.Length; ++j)
            {
                int distance = LevenshteinDistance(word, tagWords[j]);
                if (distance <= kMaxLevenshteinDistance) {
                    // With the maximum at 1, an exact word scores 2 and a one-edit word scores 1.
                    return kMaxLevenshteinDistance - distance + 1; // Test. score closer words higher.
                }
            }

        }
        return 0;
    }

    /// <summary>
    /// Entries are split on commas only and may keep spaces. ScoreWord splits them further.
    /// </summary>
    private static void ParseTagList(string tagLine, string category, ref string[] tagList) {
        if (tagLine.StartsWith(category)) {
            // Parse out all the tags of this category
            tagList = tagLine.Replace(category, string.Empty).Trim().Split(',');
        }
    }

    // Splits the query string into space-separated keywords
    static string[] PrepareQuery(string query) {
        // Words of two characters or fewer are dropped. A query made only of such words gives no
        // keywords, so nothing scores.
        string[] words = Split(query.ToLower());
        // Do not split words that are smaller than a certain size
        List<string> prepared = new List<string>();
        for (int i = 0; i < words.Length; ++i) {
            if (words[i].Length > 2) {
                prepared.Add(words[i]);
            }
        }
        return prepared.ToArray();
    }

    static string[] Split(string value) {
        return value.Split(kDelimiterChars, System.StringSplitOptions.RemoveEmptyEntries);
    }

    static int LevenshteinDistance(string a, string b)
    {
        // 999 stands for "no match". It is far above any accepted distance.
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return 999;
        // "cat" and "bat" never match, however close the rest is.
        if (a[0] != b[0]) return 999; // first character has to be correct

        int lengthA = a.Length;
        int lengthB = b.Length;
        // Both words need at least three characters before slips are tolerated.
        if (lengthA < 3 || lengthB < 3)
        {
            return 999; // Words must be a minimum length before we can count errors
        }
        var distances = new int[lengthA + 1, lengthB + 1];
        for (int i = 0; i <= lengthA; i++)
            distances[i, 0] = i;
        for (int j = 0; j <= lengthB; j++)
            distances[0, j] = j;

        for (int i = 1; i <= lengthA; i++)
        {
            char ca = a[i - 1];
            for (int j = 1; j <= lengthB; j++)
            {
                char cs = b[j - 1];
                int cost = ca == cs ? 0 : 1;

                int left = distances[i - 1, j];
                int up = distances[i, j - 1];
                int diag = distances[i - 1, j - 1];
                int[] evalParams = { left + 1, up + 1, diag + cost };

                int distance = System.Int32.MaxValue;
                for (int k = 0; k < evalParams.Length; ++k)
                {
                    if (distance > evalParams[k]) distance = evalParams[k];
                }

                // Adjust for swaps
                if (i > 1 && j > 1)
                {
                    // Swapping two neighbouring characters is tried as one more candidate cost.
                    int swap = distances[i - 2, j - 2] + 1;

                    if (a[i - 2] != b[j - 1]) swap += 1;
                    if (a[i - 1] != b[j - 2]) swap += 1;

                    // I'm substituting min here, since Unity can't use Math.Min
                    if (distance > swap) distance = swap;
                }

                distances[i, j] = distance;
            }
        }

        return distances[lengthA, lengthB];
    }
}
