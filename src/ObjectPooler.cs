using System.Collections.Generic;
using UnityEngine;

namespace balmy
{
    // Pooled instances of Resources prefabs. An instance is free while inactive (effects call SetActive(false) to re-pool).
    // Instances are kept across scene loads, so the pools stay valid for the whole session.
    public static class ObjectPooler
    {
        static Dictionary<string, List<GameObject>> pools = new Dictionary<string, List<GameObject>>();

        public static GameObject GetFromPool(string _resourcePath, Vector3 _position)
        {
            return GetFromPool(_resourcePath, _position, Quaternion.identity);
        }

        public static GameObject GetFromPool(string _resourcePath, Vector3 _position, Quaternion _rotation)
        {
            List<GameObject> _pool;
            if (!pools.TryGetValue(_resourcePath, out _pool))
            {
                _pool = new List<GameObject>();
                pools.Add(_resourcePath, _pool);
            }
            _pool.RemoveAll(_obj => _obj == null);

            GameObject _pooled = _pool.Find(_obj => !_obj.activeSelf);
            if (_pooled == null)
            {
                _pooled = (GameObject)Object.Instantiate(Resources.Load(_resourcePath), _position, _rotation);
                Object.DontDestroyOnLoad(_pooled);
                _pool.Add(_pooled);
            }
            else
            {
                _pooled.transform.position = _position;
                _pooled.transform.rotation = _rotation;
                _pooled.SetActive(true);
            }
            return _pooled;
        }
    }
}
