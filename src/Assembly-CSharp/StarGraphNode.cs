/*
 * Graph node holding a star index and the nodes it links to; the link list starts empty.
 */
using System;
using System.Collections.Generic;

public class StarGraphNode
{
	public StarGraphNode(int _index)
	{
		this.index = _index;
		this.lines = new List<StarGraphNode>();
	}

	public int index;

	public List<StarGraphNode> lines;
}
