/*
 * Searches a plain-text script for the snippets that best match a query. BreakApartScript turns
 * the script into TextSnippet records holding body text, lowercased words, starred tags and an
 * optional priority. Search scores each snippet against every query word from PrepareQuery, where
 * a tag or body word counts if it is at most one edit away, keeps snippets scoring above zero and
 * sorts them highest first, with matched words wrapped in color tags. ParseScript stands apart and
 * only logs an Ink story's knots and text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class TextSnippetSearch
{
    // Special characters that we want to split on: periods, commas,
    // quotes, dashes and TAB characters.
    private static readonly char[] kDelimiterChars = new char[]
    {
        ' ', ',', '.', ':', '“', '"', '”', '\t'
    };

    // Tags in the script will be escaped with *
    private static readonly string kTagString = "*";

    // Scores for matches
    private static readonly float kTagScore = 3.0f;
    /// <summary>
    /// A body word scores a third of a tag: an exact match gives 1 * 2 * 10 = 20 against 60 for a
    /// tag.
    /// </summary>
    private static readonly float kWordScore = 1.0f;

    // Threshold for Lavenshtein distance, how "close" a word has to
    // to be in order to be counted as a match.
    // Set to 1 to include similar common spelling errors, but not words that
    // are too different.
    private static readonly int kMaxLevenshteinDistance = 2;

    // A unit distance amount returned by LevenshteinDistance will be
    // multiplied by this
    private static readonly float kLevenshteinDistanceScoreMultiplier = 10.0f;

    // Match one text snippet, grouping 1 via {enclosing braces}
    private static readonly Regex kSnippetPattern = new Regex("{(.+?)}(\\[.+?\\])?",
            RegexOptions.Singleline);

    // Match a collection of tags, grouping 1 via *enclosing tags*
    private static readonly Regex kTagPattern = new Regex("\\*(.+?)\\*",
            RegexOptions.Singleline);

    // Match snippet priority, grouping 1 via priority:# declaration
    private static readonly Regex kPriorityPattern = new Regex("priority:\\s*(\\d+)");

    // Start color for highlighted words
    private static readonly string kHighlightStartTag1 = "<color=\"green\">";
    /// <summary>
    /// Used for near matches (distance above zero); exact matches get the green start tag.
    /// </summary>
    private static readonly string kHighlightStartTag2 = "<color=#88ff88>";

    // End tag for highlighted words
    private static readonly string kHighlightEndTag = "</color>";

    /// <summary>
    /// Needs a knot named Something in the story; moves the story there, logs every knot name, then
    /// logs all text that follows from that point.
    /// </summary>
    public static void ParseScript(string inkScript) {
        Ink.Runtime.Story story = new Ink.Runtime.Story(inkScript);
        story.ChoosePathString("Something");
        List<string> tags = story.TagsForContentAtPath("Something");

        List<string> knots = story.GetAllKnots();
        foreach (string knot in knots) {
            Debug.Log(knot);
        }

        string nextLine = story.ContinueMaximally();
        Debug.Log(nextLine);
    }

    /// <summary>
    /// Each {…} block becomes one snippet, with an optional bracketed suffix right after the
    /// closing brace. For example {The *knife* was here}[priority: 2] gives body The knife was
    /// here, words the, knife, was, here, tag knife and priority 2. Text outside braces is ignored.
    /// </summary>
    public static TextSnippet[] BreakApartScript(string textScript) {

        MatchCollection snippets = kSnippetPattern.Matches(textScript);
        TextSnippet[] corpus = new TextSnippet[snippets.Count];

        int currSnippet = 0;
        foreach (Match snippet in snippets)
        {
            // Group 1 is only the text inside the braces; stripping the asterisks leaves tag words
            // in the body as plain text.
            string bodyAndPriority = snippet.Groups[1].Value.Trim();
            string body = bodyAndPriority.Replace(kTagString, string.Empty);
            corpus[currSnippet].body = body;
            corpus[currSnippet].bodyWords = Split(body.ToLower());

            // Group 2 is empty when no bracketed suffix follows, so the match fails and priority
            // is not set.
            Match priorityMatch = kPriorityPattern.Match(snippet.Groups[2].Value);
            if (priorityMatch.Success)
            {
                corpus[currSnippet].priority = int.Parse(priorityMatch.Groups[1].Value);
            }

            // Tags are read before the asterisks are removed; each *…* span, lowercased, is one
            // tag, and a multi-word tag is compared to a query word as one string.
            MatchCollection tags = kTagPattern.Matches(bodyAndPriority);
            corpus[currSnippet].tags = new string[tags.Count];
            int tagCount = 0;
            foreach (Match tag in tags)
            {
                corpus[currSnippet].tags[tagCount] = tag.Groups[1].Value.ToLower();
                tagCount++;
            }
            currSnippet++;
        }

        return corpus;
    }

    /// <summary>
    /// Lowercases and splits on the delimiter characters, then drops words of two characters or
    /// fewer: "a red car" gives red and car.
    /// </summary>
    public static string[] PrepareQuery(string query)
    {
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

    /// <summary>
    /// Each snippet's score is the sum of ScoreWord over the query words; an empty word list scores
    /// nothing, so the result is empty.
    /// </summary>
    public static SearchResult[] Search(string query, TextSnippet[] corpus)
    {
        List<SearchResult> results = new List<SearchResult>();
        string[] queryWords = PrepareQuery(query);
        for (int i = 0; i < corpus.Length; ++i)
        {
            TextSnippet snippet = corpus[i];
            float score = 0.0f;

            // Hold matched terms here to make them green
            HashSet<WordMatch> matchedTerms = new HashSet<WordMatch>();

            for (int j = 0; j < queryWords.Length; ++j)
            {
                score += ScoreWord(queryWords[j], snippet, matchedTerms);
            }

            if (score > 0.0f)
            {
                SearchResult result = new SearchResult();
                result.snippet = snippet;
                result.score = score;
                result.highlightedBody = HighlightBody(matchedTerms, snippet.body);
                results.Add(result);
            }
        }

        results.Sort((SearchResult a, SearchResult b) => (int)(b.score - a.score));
        return results.ToArray();
    }

    // Any words in `highlightWords` will be highlighted
    private static string HighlightBody(HashSet<WordMatch> highlightWords, string body)
    {
        string result = body;
        foreach (WordMatch w in highlightWords)
        {
            string startTag = w.distance > 0 ? kHighlightStartTag2 : kHighlightStartTag1;
            // Replaces every whole-word occurrence, ignoring case; $0 puts back the text as
            // written, so The stays The inside the tag.
            result = Regex.Replace(result, "\\b" + Regex.Escape(w.word) + "\\b",
                                    startTag + "$0" + kHighlightEndTag,
                                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
        return result;
    }

    static string[] Split(string value) {
        return value.Split(kDelimiterChars, System.StringSplitOptions.RemoveEmptyEntries);
    }

    /// Convenience methods

    private static float ScoreWord(string word, TextSnippet snippet,
                                   HashSet<WordMatch> matchedTerms)
    {
        // Each tag and body word at distance 0 or 1 adds a weighted amount and is recorded for
        // highlighting. Query knife against tag knife adds 3 * (2 - 0) * 10 = 60, body word knife
        // adds 20 more, and a one-edit match such as knive adds half as much. Priority is added
        // once per query word that matched anything.
        float wordScore = 0.0f;
        for (int i = 0; i < snippet.tags.Length; ++i) {
            int distance = LevenshteinDistance(word, snippet.tags[i]);
            if (distance < kMaxLevenshteinDistance)
            {
                wordScore += kTagScore * ((kMaxLevenshteinDistance - distance) * kLevenshteinDistanceScoreMultiplier);
            }
            if (distance < kMaxLevenshteinDistance) {
                matchedTerms.Add(new WordMatch() {
                    query=word,
                    word=snippet.tags[i],
                    distance=distance
                });
            }
        }

        for (int i = 0; i < snippet.bodyWords.Length; ++i) {
            int distance = LevenshteinDistance(word, snippet.bodyWords[i]);
            if (distance < kMaxLevenshteinDistance)
            {
                wordScore += kWordScore * ((kMaxLevenshteinDistance - distance) * kLevenshteinDistanceScoreMultiplier);
            }

            if (distance < kMaxLevenshteinDistance) {
                matchedTerms.Add(new WordMatch() {
                    query=word,
                    word=snippet.bodyWords[i],
                    distance=distance
                });
            }

        }
        if (wordScore > 0.0f)
        {
            wordScore += snippet.priority;
        }
        return wordScore;
    }
    
    // https://en.wikipedia.org/wiki/Levenshtein_distance
    static int LevenshteinDistance(string a, string b)
    {
        // 999 lies far above any threshold, so an empty word, a differing first letter or a word
        // under three letters never matches.
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return 999;
        if (a[0] != b[0]) return 999; // first character has to be correct
        int lengthA = a.Length;
        int lengthB = b.Length;
        if (lengthA < 3 || lengthB < 3)
        {
            return 999; // Words must be a minimum length before we can count errors
        }
        // distances[i, j] holds the edits between the first i letters of a and the first j letters
        // of b; the first row and column count inserting or deleting every letter.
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
                    // Counts an adjacent swap as one edit: clue against cleu reaches distances[2,
                    // 2] = 0 plus 1, giving 1 where the other paths give 2. Each crossed letter
                    // that differs adds one, so the swap only wins when both match.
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
