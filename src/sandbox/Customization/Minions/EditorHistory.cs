/*
 * Undo and redo stacks of EditorAction, where the last list element is the top. An important
 * action clears the redo stack and marks the history dirty. An unimportant action added after some
 * undos instead stashes the redo stack in m_RedoCaches and records in m_CacheCursor the undo entry
 * just beneath it. A later Redo with an empty redo stack undoes every action above that cursor and
 * restores the stash. For example, Undos [A] and Redos [B] followed by unimportant C give Undos
 * [A, C] with cache [B]; Redo then undoes C and redoes B. The lists exist only between Init and
 * Free.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EditorHistory
{
    private const int MAX_HISTORY_LENGTH = 65535;

    private bool _initialized;
    private List<EditorAction> m_Undos;
    private List<EditorAction> m_Redos;

    // m-op: modified/main operation. r-op: revoked operation.
    private EditorAction m_CacheCursor;
    private List<EditorAction> m_RedoCaches;
    private int m_MaxLen;

    public EditorHistory()
    {
    }

    public int undoCount
    {
        get{ return m_Undos.Count; }
    }

    public int redoCount
    {
        get{ return m_Redos.Count; }
    }

    public EditorAction GetUndoAction(int index)
    {
        return m_Undos[index];
    }

    public EditorAction GetRedoAction(int index)
    {
        return m_Redos[index];
    }

    public EditorAction curDoAction { get; private set; }

    public bool isDirty { get; set; }

    public event Action onNavigation;

    public void Init(int length = MAX_HISTORY_LENGTH)
    {
        if (!_initialized)
        {
            // Only the initial allocation is capped at 100; the real limit, m_MaxLen, can be far
            // larger.
            int capacity = length > 100 ? 100 : length;
            m_Undos = new List<EditorAction>(capacity);
            m_Redos = new List<EditorAction>(capacity);
            m_RedoCaches = new List<EditorAction>(capacity);

            m_MaxLen = length;

            _initialized = true;
        }
    }

    public void Free()
    {
        if (_initialized)
        {
            m_Undos.Clear();
            m_Redos.Clear();
            m_RedoCaches.Clear();
            m_CacheCursor = null;

            m_Undos = null;
            m_Redos = null;
            m_RedoCaches = null;
            m_MaxLen = 0;
            _initialized = false;
        }
    }

    public void ClearAction()
    {
        m_Undos.Clear();
        m_Redos.Clear();
        m_RedoCaches.Clear();
        m_CacheCursor = null;
    }

    public void AddAction(EditorAction action)
    {
        if (action.important)
        {
            isDirty = true;
        }

        // At the limit, the oldest undo entry is dropped so the new one fits.
        if (m_Undos.Count == m_MaxLen)
        {
            m_Undos.RemoveAt(0);
        }

        m_Undos.Add(action);
        curDoAction = action;

        if (!action.important)
        {
            if (m_Redos.Count != 0) // case: m-op r-op m-op
            {
                if (m_Undos.Count > 1)
                {
                    // The cursor is the entry just beneath the new action, which is where a later
                    // Redo rolls back to.
                    m_CacheCursor = m_Undos[m_Undos.Count - 2];
                }
                else
                {
                    // A null cursor makes the rollback loops in Redo run down to the bottom of the
                    // undo stack.
                    m_CacheCursor = null; // m-op from a cleared undo stack.
                }
                m_RedoCaches.Clear();
                m_RedoCaches.AddRange(m_Redos);
                m_Redos.Clear();
            }
        }
        else
        {
            // case: m-op ... r-op ... m-op
            m_CacheCursor = null;
            m_RedoCaches.Clear();
            m_Redos.Clear(); // case: m-op r-op
        }
    }

    public EditorAction lastNavigatedAction { get; private set; }

    public bool Undo()
    {
        if (m_Undos.Count == 0)
            return false;
        int index = m_Undos.Count - 1;
        m_Undos[index].Undo();
        lastNavigatedAction = m_Undos[index];
        if (m_Undos[index].important)
        {
            isDirty = true;
        }
        // After an undo, the current action becomes the new top of the undo stack, or null when it
        // is empty.
        curDoAction = index - 1 >= 0 ? m_Undos[index - 1] : null;
        m_Redos.Add(m_Undos[index]);
        m_Undos.RemoveAt(index);
        if (onNavigation != null)
        {
            onNavigation();
        }
        return true;
    }

    public bool Redo()
    {
        if (m_Redos.Count == 0) // There is no r-op to re-do; However there may be some m-op. Move the m-op to r-op.
        {
            if (m_RedoCaches.Count != 0)
            {
                // Undoes and removes entries from the top until the cursor entry is reached,
                // leaving the cursor itself applied.
                for (int i = m_Undos.Count - 1; i >= 0 && m_Undos[i] != m_CacheCursor; --i) // Rollback to the begining of m-op.
                {
                    m_Undos[i].Undo();
                    m_Undos.RemoveAt(i);
                }
                m_Redos.AddRange(m_RedoCaches);
                m_RedoCaches.Clear();
                _redo();
                return true;
            }
        }
        else // There is r-op to re-do.
        {
            // Applies only when a stash exists and the next redo entry is important.
            if (m_RedoCaches.Count != 0 && m_Redos[m_Redos.Count - 1].important) // The top r-op is m-op. Redo only till the first r-op.
            {
                // If the cursor is not among the redo entries, the actions above it are rolled
                // back and the stash is appended before the top entry is redone.
                int index = m_Redos.FindIndex(item => item == m_CacheCursor);
                if (index == -1) // The m-op is modified, r-op will be cleared when next m-op is added. However the cache may be invalid.
                {
                    for (int i = m_Undos.Count - 1; i >= 0 && m_Undos[i] != m_CacheCursor; --i)
                    {
                        m_Undos[i].Undo();
                        m_Undos.RemoveAt(i);
                    }
                    m_Redos.AddRange(m_RedoCaches);
                    m_RedoCaches.Clear();
                }
            }
            _redo();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Redoes the top redo entry, moves it back onto the undo stack and makes it the current
    /// action; callers check first that the redo list is not empty.
    /// </summary>
    private void _redo()
    {
        int index = m_Redos.Count - 1;
        if (m_Redos[index].important)
        {
            isDirty = true;
        }
        m_Redos[index].Redo();
        lastNavigatedAction = m_Redos[index];
        curDoAction = m_Redos[index];
        m_Undos.Add(m_Redos[index]);
        m_Redos.RemoveAt(index);
        if (onNavigation != null)
        {
            onNavigation();
        }
    }
}
