/*
 * Bundles a snippet with a highlighted copy of its body text and a float score.
 */
using UnityEngine;

public struct SearchResult
{
    public TextSnippet snippet;
    public string highlightedBody;
    public float score;
}
