/*
 * A byte grid, empty at first, paired with a list of cell changes, each holding an x, a y and a
 * new value.
 */
using UnityEngine;
using System.Collections.Generic;

public class byte2DArray {

	public byte[,] data = new byte[0,0];

	public List<byteChange> latestChanges = new List<byteChange>();

	public class byteChange
	{
		public int x
		{
			get;
			set;
		}
		public int y
		{
			get;
			set;
		}	
		public byte value
		{
			get;
			set;
		}
		public byteChange()
		{
		}		
	}
}
