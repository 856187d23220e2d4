/*
 * Adds a ConcurrentDictionary lookup that returns default(TValue) for a missing key, meaning null
 * for reference types and 0 for int, instead of throwing.
 */
using System.Collections.Concurrent;

namespace Mapping.Core.Extensions
{
    /// <summary>
    /// 字典扩展方法
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// 获取键对应的值，键不存在时返回默认值
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }
    }
}
