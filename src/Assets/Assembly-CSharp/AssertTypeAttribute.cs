/*
 * PropertyAttribute that only stores the Type passed to its constructor.
 */
using System;
using UnityEngine;

public class AssertTypeAttribute : PropertyAttribute
{
  public Type assertType;

  public AssertTypeAttribute(Type type)
  {
    this.assertType = type;
  }
}
