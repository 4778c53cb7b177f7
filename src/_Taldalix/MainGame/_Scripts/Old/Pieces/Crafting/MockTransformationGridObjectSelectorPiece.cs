/*
 * Specializes the generic grid object selector for CraftingMockup transformations without adding
 * members.
 */
using UnityEngine;

public class MockTransformationGridObjectSelectorPiece : GridObjectSelectorPiece<CraftingMockup.Transformation>
{
}
