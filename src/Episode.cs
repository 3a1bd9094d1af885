/*
 * Serializable data for one episode: its ids and its ordered list of Story entries.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Episode {
	public string _id;
	public int identification;
	public List<Story> stories;
}
