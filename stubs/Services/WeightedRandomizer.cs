// Stand-in for the Weighted Randomizer library: picks an item with a chance in proportion to its
// weight, using the engine's Random.
using System.Collections.Generic;
using System.Linq;

namespace Weighted_Randomizer
{
    public class DynamicWeightedRandomizer<T>
    {
        List<(T item, int weight)> items = new List<(T, int)>();

        public void Add(T _item, int _weight) => items.Add((_item, _weight));

        public T NextWithReplacement()
        {
            int roll = UnityEngine.Random.Range(0, items.Sum(i => i.weight));
            foreach ((T item, int weight) in items)
            {
                if (roll < weight)
                {
                    return item;
                }
                roll -= weight;
            }
            return items.Last().item;
        }
    }
}
