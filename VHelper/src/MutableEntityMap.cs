/*
 * Callers get a read-only, id-keyed dictionary of link models, while internal code edits it.
 * AddEntry throws on a duplicate id, whereas Upsert overwrites the existing entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

public sealed class MutableEntityMap<TEntity> : ReadOnlyDictionary<long, TEntity> where TEntity : LinkModel {

    internal MutableEntityMap(IDictionary<long, TEntity> entries) : base(entries) {
    }

    internal void AddEntry(TEntity entity) => Dictionary.Add(entity.ID, entity);

    internal void Upsert(TEntity entity) => Dictionary[entity.ID] = entity;

    internal bool RemoveById(long id) => Dictionary.Remove(id);
}
