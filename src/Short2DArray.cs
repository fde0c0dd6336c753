/*
 * A ushort grid, empty at first, paired with a list of cell changes, each holding an x, a y and a
 * new value.
 */
using UnityEngine;
using System.Collections.Generic;

public class short2DArray {
	
	public ushort[,] data = new ushort[0,0];

	public List<shortChange> latestChanges = new List<shortChange>();
	
	public class shortChange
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
		public ushort value
		{
			get;
			set;
		}
		public shortChange()
		{
		}		
	}
}
