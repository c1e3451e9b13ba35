/*
 * Keeps an intrusive singly linked list: items derive from LinkedListItem and carry their own next
 * link. One stored cursor drives walking: iterateItems resets it to the head, and each nextItem
 * call advances it, first unlinking the current item when remove is true.
 */
namespace velleza.util
{
    public class LinkedListItem
    {
        public LinkedListItem next;
    }

    public class SingleLinkedList<T> where T : LinkedListItem
    {
        public T head;
        public T tail;
        public int itemCount;

        private T iteratorPtr;
        private T iteratorPre;

        public void addItem(T item)
        {
            if (itemCount == 0)
            {
                head = tail = item;
            }
            else
            {
                tail.next = item;
                tail = item;
            }

            // Cleared so an item taken from another chain does not bring its old successors along.
            item.next = null;
            itemCount++;
        }

        public T iterateItems()
        {
            iteratorPre = default(T);
            iteratorPtr = head;
            return iteratorPtr;
        }

        public T nextItem(bool remove = false)
        {

            // On removal iteratorPre stays put because it becomes the predecessor of the next
            // item, and the removed item's next link is still read to advance.
            if (remove)
            {
                if (iteratorPtr == head)
                {
                    head = head.next as T;
                }
                else
                {
                    iteratorPre.next = iteratorPtr.next;
                }
                if (iteratorPtr == tail)
                {
                    tail = iteratorPre;
                }
                itemCount--;
            }
            else
            {
                iteratorPre = iteratorPtr;
            }

            iteratorPtr = iteratorPtr.next as T;

            return iteratorPtr;
        }

        public void clearItems()
        {
            head = tail = default(T);
            itemCount = 0;
        }

    }
}
