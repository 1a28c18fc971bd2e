/*
 * Keeps an undo list capped at 100 entries and a redo stack of change commands, tagging each entry
 * with an id from a counter shared by every UndoHistory. Record appends a change and empties redo,
 * Undo and Redo move the newest entry between the two collections, and every operation that alters
 * either one raises changed. Position reports the id of the newest undoable entry, or a remembered
 * base id when none is left.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal sealed class UndoHistory
{
    public void AddChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = this.changed;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
            eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    public void RemoveChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = this.changed;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
            eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    public bool HasUndo()
    {
        return this.undoEntries.Count > 0;
    }

    public bool HasRedo()
    {
        return this.redoEntries.Count > 0;
    }

    public string GetUndoDescription()
    {
        LinkedListNode<UndoHistory.HistoryEntry> last = this.undoEntries.Last;
        return (last != null) ? last.Value.Command.Description : null;
    }

    public string GetRedoDescription()
    {
        bool hasRedo = this.redoEntries.Count > 0;
        string result;
        if (hasRedo)
        {
            result = this.redoEntries.Peek().Command.Description;
        }
        else
        {
            result = null;
        }
        return result;
    }

    public int GetUndoCount()
    {
        return this.undoEntries.Count;
    }

    /// <summary>
    /// Example: after records with ids 5, 6 and 7, Position is 7; undoing all three makes it
    /// basePosition, which is 0 for a fresh history or the id kept by trimming or Clear.
    /// </summary>
    public long Position
    {
        get
        {
            LinkedListNode<UndoHistory.HistoryEntry> last = this.undoEntries.Last;
            return (last != null) ? last.Value.Id : this.basePosition;
        }
    }

    /// <summary>
    /// The id comes from Interlocked.Increment on the static counter, so ids rise in recording
    /// order and are never reused across instances within one process. When a 101st entry arrives
    /// the oldest is dropped and its id becomes basePosition: with ids 1 to 101, entry 1 goes, ids
    /// 2 to 101 stay, and undoing all of them leaves Position at 1.
    /// </summary>
    public void Record(ChangeTracker change)
    {
        this.undoEntries.AddLast(new HistoryEntry
        {
            Command = change,
            Id = Interlocked.Increment(ref nextId)
        });
        bool tooMany = this.undoEntries.Count > 100;
        if (tooMany)
        {
            this.basePosition = this.undoEntries.First.Value.Id;
            this.undoEntries.RemoveFirst();
        }
        this.redoEntries.Clear();
        this.RaiseChanged();
    }

    internal ChangeTracker PeekUndo()
    {
        LinkedListNode<UndoHistory.HistoryEntry> last = this.undoEntries.Last;
        return (last != null) ? last.Value.Command : null;
    }

    internal ChangeTracker PeekRedo()
    {
        bool hasRedo = this.redoEntries.Count > 0;
        ChangeTracker result;
        if (hasRedo)
        {
            result = this.redoEntries.Peek().Command;
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Callers must check HasUndo first, because on an empty list Last is null and this throws.
    /// Redo likewise needs HasRedo, since Pop on an empty stack throws InvalidOperationException.
    /// </summary>
    internal void Undo()
    {
        this.redoEntries.Push(this.undoEntries.Last.Value);
        this.undoEntries.RemoveLast();
        this.RaiseChanged();
    }

    internal void Redo()
    {
        this.undoEntries.AddLast(this.redoEntries.Pop());
        this.RaiseChanged();
    }

    public void Clear()
    {
        bool isEmpty = this.undoEntries.Count == 0 && this.redoEntries.Count == 0;
        if (!isEmpty)
        {
            // basePosition takes the current Position before the lists are emptied, so Position
            // reads the same before and after clearing; an already empty history raises no event.
            this.basePosition = this.Position;
            this.undoEntries.Clear();
            this.redoEntries.Clear();
            this.RaiseChanged();
        }
    }

    private void RaiseChanged()
    {
        EventHandler eventHandler = this.changed;
        if (eventHandler != null)
        {
            eventHandler(this, EventArgs.Empty);
        }
    }

    private EventHandler changed;

    private readonly LinkedList<UndoHistory.HistoryEntry> undoEntries = new LinkedList<HistoryEntry>();

    private readonly Stack<UndoHistory.HistoryEntry> redoEntries = new Stack<HistoryEntry>();

    private static long nextId;

    private long basePosition;

    private sealed class HistoryEntry
    {
        public ChangeTracker Command;

        public long Id;
    }
}
