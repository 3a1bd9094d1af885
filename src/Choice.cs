/*
 * Plain data for one choice: its id, line id, score, text and nested lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class Choice {
	public int identification;
	public int lineId;
	public int score;
	public string content;
	public List<Line> lines;
}
