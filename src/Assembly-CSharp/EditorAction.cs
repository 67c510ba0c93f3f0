/*
 * An undoable edit made of two delegates: Undo runs the undo action and Redo runs the redo action.
 * Each call throws if its delegate is null.
 */
using System;

public class EditorAction : EditorModify
{
	public EditorAction(Action undo, Action redo, bool important)
	{
		this.undo = undo;
		this.redo = redo;
		this.important = important;
	}

	public override void Undo()
	{
		this.undo();
	}

	public override void Redo()
	{
		this.redo();
	}

	public bool important;

	private Action undo;

	private Action redo;
}
