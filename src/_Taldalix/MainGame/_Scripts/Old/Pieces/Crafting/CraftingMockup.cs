using System;
using System.Collections.Generic;
using UnityEngine;

public class CraftingMockup : MonoBehaviour
{
    [Serializable]
    public class Transformation
    {
        public List<ItemStack> input = new List<ItemStack>();
        public List<ItemStack> output = new List<ItemStack>();
    }

    public MockTransformationGridObjectSelectorPiece _selector;
    public List<Transformation> _transformations = new List<Transformation>();

    private void OnEnable()
    {
        _selector.Set(_transformations);
    }
}
