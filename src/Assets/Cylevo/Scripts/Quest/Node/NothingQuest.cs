/*
 * Adds nothing to BaseQuest; only its editor node width is set to 240.
 */
using UnityEngine;

using XNode;


[NodeWidth (240)]
public class NothingQuest : BaseQuest
{
}
