/*
 * Pairs a query string with a word string and an integer distance.
 */
using UnityEngine;

public struct WordMatch
{
    public string query;
    public string word;
    public int distance;
}
