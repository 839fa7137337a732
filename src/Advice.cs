/*
 * Holds one advice entry as read-only texts, key, rank and page, all assigned once in the
 * constructor.
 */
using System;

sealed class Advice {
    public readonly string Id, Title, Brief, Body, Action, Key;
    public readonly int Page, Rank;

    public Advice(string id, int rank, int page, string title, string brief, string body, string action, string key) {
        Id = id; Rank = rank; Page = page; Title = title; Brief = brief; Body = body; Action = action; Key = key;
    }
}
