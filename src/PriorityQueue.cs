using System;
using System.Collections.Generic;

/// <summary>
/// Binary min-heap of float elements. The item with the smallest Priority value sits at index 0 and
/// is returned first. Equal priorities come out in no fixed order.
/// </summary>
public class PriorityQueue
{
    // The actual heap. Using a List<QueueItem> to simulate a heap.
    private List<QueueItem> heap;

    // Constructor, initializes the heap
    public PriorityQueue()
    {
        heap = new List<QueueItem>();
    }

    // Property to get the count of items in the queue
    public int Count { get { return heap.Count; } }

    // Property to check if the queue is empty
    public bool IsEmpty { get { return heap.Count == 0; } }

    // Enqueue operation - add an element with a given priority
    public void Enqueue(float element, float priority)
    {
        heap.Add(new QueueItem(element, priority));
        // The new item starts in the last slot and moves up while its priority is below its
        // parent's.
        int childIndex = heap.Count - 1;
        BubbleUp(childIndex);
    }

    // Peek operation - get the element with the highest priority without removing it
    public float Peek()
    {
        if (IsEmpty)
        {
            throw new InvalidOperationException("Priority queue is empty.");
        }
        return heap[0].Element;
    }

    // Dequeue operation - remove and return the element with the highest priority
    public float Dequeue()
    {
        if (IsEmpty)
        {
            throw new InvalidOperationException("Priority queue is empty.");
        }

        float frontItem = heap[0].Element;
        // Move the last item to the front and remove it from the end
        heap[0] = heap[heap.Count - 1];
        heap.RemoveAt(heap.Count - 1);

        // Re-heapify
        if (heap.Count > 0)
        {
            // Skipped when the removed item was the only one, since index 0 no longer exists.
            BubbleDown(0);
        }
        return frontItem;
    }


    // Method to maintain heap property by bubbling up
    private void BubbleUp(int index)
    {
        while (index > 0)
        {
            // The parent of index i is (i - 1) / 2, so indexes 5 and 6 both have parent 2.
            int parentIndex = (index - 1) / 2;

            // If current item has a lower priority than its parent, swap them
            if (heap[index].Priority >= heap[parentIndex].Priority)
                break;

            QueueItem tmp = heap[index];
            heap[index] = heap[parentIndex];
            heap[parentIndex] = tmp;

            index = parentIndex;
        }
    }
    // Method to maintain heap property by bubbling down
    private void BubbleDown(int index)
    {

        // smallestIndex ends each pass on the smallest of the node and its two children. After a
        // swap it equals the new index, so the next comparison starts from the node being sunk.
        int smallestIndex = index;
        while (true)
        {
            // The children of index i are 2i + 1 and 2i + 2, so index 2 has children 5 and 6.
            int leftChild = 2 * index + 1;
            int rightChild = 2 * index + 2;

            // Check if left child exists and has a higher priority
            if (leftChild < heap.Count && heap[leftChild].Priority < heap[smallestIndex].Priority)
            {
                smallestIndex = leftChild;
            }

            // Check if right child exists and has a higher priority
            if (rightChild < heap.Count && heap[rightChild].Priority < heap[smallestIndex].Priority)
            {
                smallestIndex = rightChild;
            }

            // Stops when neither child is strictly smaller, so equal priorities are never swapped.
            if (smallestIndex == index)
                break;

            QueueItem tmp = heap[index];
            heap[index] = heap[smallestIndex];
            heap[smallestIndex] = tmp;

            index = smallestIndex;
        }
    }

    // QueueItem struct to hold an element and its priority
    private struct QueueItem
    {
        public float Element;
        public float Priority;

        public QueueItem(float element, float priority)
        {
            Element = element;
            Priority = priority;
        }
    }

}
