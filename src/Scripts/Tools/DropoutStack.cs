using UnityEngine;

/// <summary>
/// Fixed-size stack that overwrites its oldest item when full. Capacity must be at least 1, because
/// Push takes a modulo by items.Length.
/// </summary>
public class DropoutStack<T>
{
    private T[] items;
    public int Count { get; private set; }
    private int top;

    public DropoutStack(int capacity)
    {
        items = new T[capacity];
        top = 0;
        Count = 0;
    }

    public void Push(T item)
    {
        //overwrite oldest element if capacity is reached 
        items[top] = item;

        //always refer to the top with modulus
        top = (top + 1) % items.Length;

        //count number of elements in stack capped at the max capacity of the array
        Count += 1;
        // After overflow the stack keeps only the newest capacity items. Example: with capacity 3,
        // pushing A, B, C, D then popping gives D, C, B.
        Count = Mathf.Clamp(Count, 0, items.Length);
    }

    public T Pop()
    {
        if (Count == 0)
            throw new System.InvalidOperationException("Stack is empty!");

        //count down modulus
        top = (items.Length + top - 1) % items.Length;

        Count -= 1;
        Count = Mathf.Clamp(Count, 0, items.Length);
        // The popped slot is not cleared, so the stack still holds a reference to it.
        return items[top];
    }

    /// <summary>
    /// Does not check Count. On an empty stack it returns whatever the previous slot holds, or
    /// default(T).
    /// </summary>
    public T Peek()
    {
        return items[(items.Length + top - 1) % items.Length];
    }

    public bool IsEmpty()
    {
        return Count == 0;
    }
}
