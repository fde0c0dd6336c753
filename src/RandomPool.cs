/*
 * Hands out items in shuffled order without repeats. The pool is a shuffled copy of the options,
 * and getItem takes the front item. When the pool empties it is reshuffled, so each option comes
 * out once per round.
 */
using System;
using System.Collections.Generic;

public class RandomPool<T> {
    private List<T> options = new List<T>();
    private List<T> currentPool = new List<T>();

    public RandomPool(List<T> options) {
        // The list is kept by reference, so later changes to it appear at the next reshuffle.
        this.options = options;
        populatePool();

    }

    public List<T> populatePool() {
        currentPool.Clear();

        List<T> tempHolder = new List<T>(options);
        List<T> result = new List<T>();
        while (tempHolder.Count > 0) {
            // Moves a random remaining element into the result. Range with int arguments excludes
            // the upper bound, so the index is always valid.
            T temp = tempHolder[UnityEngine.Random.Range(0, tempHolder.Count)];
            tempHolder.Remove(temp);
            result.Add(temp);
        }

        currentPool = result;
        // Returns the live list rather than a copy, so a caller that edits it changes the pool.
        return getCurrentPool();
    }

    private void consumeItem(T item) {
        currentPool.Remove(item);
        if (currentPool.Count == 0) {
            populatePool();
        }
    }

    public T getItem() {
        if (currentPool.Count == 0) {
            populatePool();
        }
        T result = currentPool[0];
        consumeItem(result);
        return result;
    }

    public List<T> getCurrentPool() {
        return currentPool;
    }
}
