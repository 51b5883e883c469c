/*
 * Math and list helpers: a linear range remap, a seeded in-place shuffle, and the angle of a
 * segment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace balmy
{
    public static class ExtensionMethods
    {
        public static float Remap(this float _value, float _from1, float _to1, float _from2, float _to2)
        {
            // Linear and unclamped: 5 in 0..10 maps into 100..200 as 150, and 15 gives 250.
            return (_value - _from1) / (_to1 - _from1) * (_to2 - _from2) + _from2;
        }

        public static void Shuffle<T>(this IList<T> _list, System.Random _rng)
        {
            for (int i = _list.Count - 1; i > 0; i--)
            {
                // Fisher–Yates: j is drawn from 0..i inclusive, so an item may stay in place.
                int j = _rng.Next(i + 1);
                T _temp = _list[i];
                _list[i] = _list[j];
                _list[j] = _temp;
            }
        }

        public static float AngleBetweenVector2(Vector2 _from, Vector2 _to)
        {
            Vector2 _difference = _to - _from;
            return Mathf.Atan2(_difference.y, _difference.x) * Mathf.Rad2Deg;
        }
    }
}
