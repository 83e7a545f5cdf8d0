/*
 * Searches an Ink story and lists the hits as UI entries. Awake builds the Story from the corpus
 * asset's text. Search clears old entries, rejects short queries, asks StorySearch for ranked
 * matches and, for each one shown, moves the shared story to that knot to read a title and body.
 * AddResult builds each entry from the prefab.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Ink.Runtime;

public class SearchUI : MonoBehaviour
{
    [SerializeField] private int maxSearchResults = 5;
    [SerializeField] private int minQueryLength = 3;
    [SerializeField] private TextAsset corpus = default;
    [SerializeField] private RectTransform resultsPanel;
    [SerializeField] private GameObject resultPrefab;

    private TextSnippet[] _snippets;
    private SearchResult[] _results;
    private Story story;
    void Awake() {
        string content = corpus.text;
        story = new Story(content);
    }
    public void Search(string query) {
        // Clear previous search results
        foreach (Transform child in resultsPanel) {
                Destroy(child.gameObject);
        }
        // Trimmed first, so padding does not count toward minQueryLength: with 3, " ab " is
        // rejected.
        query = query.Trim();
        if (query.Length < minQueryLength) {
            AddResult("<b>Your search term is too short.</b>", string.Empty);
            return;
        }

        StorySearch.SearchResult[] results = StorySearch.Search(story, query);
        if (results.Length > 0 ) {
            // At most maxSearchResults entries are shown; a note is added when more were found.
            for (int i = 0; i < Mathf.Min(results.Length, maxSearchResults); ++i) {
                // Jump to the snippet's knot; its first line becomes the title.
                story.ChoosePathString(results[i].snippet.knotID);
                string title = story.Continue();
                // Reads on until the story cannot continue, so the body is everything after the
                // title from that knot; the story stays at that point until the next search moves
                // it.
                string body = story.ContinueMaximally();
                AddResult(title, body);
            }
            if (results.Length > maxSearchResults) {
                AddResult("<b>There are too many results to show. Refine your search.</b>", string.Empty);
            }
        }
        else {
            AddResult("<b>Nothing found. Try a different search term and check your spelling.</b>", string.Empty);
        }
    }

    void AddResult(string title, string text) {
        // The prefab needs the title as child 0 and the body as child 1, each with a
        // TextMeshProUGUI.
        GameObject resultObject = Instantiate(resultPrefab);
        GameObject titleObject = resultObject.transform.GetChild(0).gameObject;
        GameObject textObject = resultObject.transform.GetChild(1).gameObject;
        TextMeshProUGUI titleText = titleObject.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI bodyText = textObject.GetComponent<TextMeshProUGUI>();
        titleText.text = title;
        bodyText.text = text; 
        // worldPositionStays false makes the entry take the panel's layout instead of keeping its
        // spawn position.
        resultObject.transform.SetParent(resultsPanel.transform, false);
    }
}
