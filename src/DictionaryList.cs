/*
 * Maps each key to a list of values and keeps them in a private Dictionary. A key's list is
 * created on its first Add or on its first indexer read. Each member that changes the contents
 * calls CheckForReadOnly first, so they throw InvalidOperationException once ReadOnly is set to
 * true. The non-generic Entries view hands out each key as an object and its list as an
 * IEnumerable, and Log.ToDisplay uses it to print "( key => [items] )".
 */
namespace PeldaDex.Common {
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>
  /// Provides a generic collection of key value pairs, where keys are unique and values are lists of objects.
  /// </summary>
  public class DictionaryList<K, V> :
      IDictionaryList<K, V>,
      IDictionary<K, List<V>>,
      IDictionaryList {
    private Dictionary<K, List<V>> dict = new Dictionary<K, List<V>>();
    private bool readOnly;
    public bool ReadOnly {
      set { this.readOnly = value; }
    }

    /// <summary>
    /// Creates and stores an empty list the first time a key is seen, then appends to it. For
    /// example, Add("a", 1) followed by Add("a", 2) leaves one entry "a" holding [1, 2].
    /// </summary>
    public void Add(K key, V value) {
      CheckForReadOnly();

      if (!ContainsKey(key)) {
        var list = new List<V>();
        Add(key, list);
      }

      this[key].Add(value);
    }

    /// <summary>
    /// Throws ArgumentException from the dictionary if the key already has a list, unlike the
    /// single-value Add, which appends.
    /// </summary>
    public void Add(K key, List<V> value) {
      CheckForReadOnly();
      dict.Add(key, value);
    }

    public bool ContainsKey(K key) {
      return dict.ContainsKey(key);
    }

    public ICollection<K> Keys {
      get { return dict.Keys; }
    }

    public bool Remove(K key) {
      CheckForReadOnly();
      return dict.Remove(key);
    }

    public bool TryGetValue(K key, out List<V> value) {
      return dict.TryGetValue(key, out value);
    }

    public ICollection<List<V>> Values {
      get { return dict.Values; }
    }

    public List<V> this[K key] {
      // Reading a missing key stores an empty list and returns it, so the read raises Count and
      // makes ContainsKey true for that key.
      get {
        if (!ContainsKey(key)) {
          dict.Add(key, new List<V>());
        }

        return dict[key];
      }
      set {
        CheckForReadOnly();
        dict[key] = value;
      }
    }

    /// <summary>
    /// Unlike the indexer, a missing key gets a new list that is not stored, so the lookup leaves
    /// the contents unchanged.
    /// </summary>
    public IEnumerable<V> GetValueOrEmpty(K key) {
      if (ContainsKey(key)) {
        return dict[key];
      }

      return new List<V>();
    }

    public override string ToString() {
      return dict.ToString();
    }

    #region IDictionary<K,List<V>> Members

    public void Add(KeyValuePair<K, List<V>> item) {
      CheckForReadOnly();
      dict.Add(item.Key, item.Value);
    }

    public void Clear() {
      CheckForReadOnly();
      dict.Clear();
    }

    public bool Contains(KeyValuePair<K, List<V>> item) {
      // Compares the stored list by reference, so a separate list holding the same items is not
      // counted as contained, and Remove(item) then removes nothing.
      return dict.ContainsKey(item.Key) && dict[item.Key] == item.Value;
    }

    public void CopyTo(KeyValuePair<K, List<V>>[] array, int arrayIndex) {
      throw new Exception("The method or operation is not implemented.");
    }

    public int Count {
      get { return dict.Count; }
    }

    public bool IsReadOnly {
      get { return readOnly; }
    }

    public bool Remove(KeyValuePair<K, List<V>> item) {
      CheckForReadOnly();
      return Contains(item) && dict.Remove(item.Key);
    }

    #endregion

    #region IEnumerable<KeyValuePair<K,List<V>>> Members

    public IEnumerator<KeyValuePair<K, List<V>>> GetEnumerator() {
      return dict.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator() {
      return dict.GetEnumerator();
    }

    #endregion

    #region IDictionaryList Members

    IEnumerable<KeyValuePair<object, IEnumerable>> IDictionaryList.Entries {
      get {
        foreach (KeyValuePair<K, List<V>> kvp in this) {
          yield return new KeyValuePair<object, IEnumerable>(kvp.Key, kvp.Value);
        }
      }
    }

    #endregion

    private void CheckForReadOnly() {
      if (readOnly) {
        throw new InvalidOperationException("DictionaryList is read only");
      }
    }
  }
}
