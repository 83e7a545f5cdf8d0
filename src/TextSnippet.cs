/*
 * Holds a body string together with a word array, tag strings and an integer priority.
 */
using UnityEngine;

public struct TextSnippet
{
    public string body;
    public string[] bodyWords;
    public string[] tags;
    public int priority;
}
