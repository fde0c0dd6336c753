/*
 * Fills a fixed set of leaderboard rows and a separate row for the local player; the rows come
 * from the inspector, and Start publishes the static instance.
 */
#pragma warning disable 1591

using UnityEngine;
using System.Collections.Generic;

public class LeaderBoard : MonoBehaviour
{
	[SerializeField]
	LeaderBoardItem Us;

	public static LeaderBoard instance;

	[SerializeField]
	List<LeaderBoardItem> Leaderboard = new List<LeaderBoardItem>();

	// Use this for initialization
	void Start ()
	{
		LeaderBoard.instance = this;
	}

	// Update is called once per frame
	void Update ()
	{

	}

	public void SetLeaderBoard(List<string> names, List<float> scores)
	{
		for (int i = 0; i < names.Count; i++)
		{
			string name = names[i];
			int score = (int)scores[i];
			// Entries beyond the configured rows are dropped.
			if (Leaderboard.Count > i)
				Leaderboard[i].SetItem(name, score);
		}
	}

	public void SetUs(string name, int score)
	{
		Us.SetItem(name, score);
	}

}
