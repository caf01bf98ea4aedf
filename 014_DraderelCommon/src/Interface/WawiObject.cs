/*
 * Gives warehouse objects a numeric WawiId and bases equality, hashing, ordering and ToString on
 * that id alone. WawiShop adds a name and uses -1 when no id is given.
 */
using System;

namespace Draderel.Common.Interface
{
    [Serializable]
    public class WawiObject : Initializable<WawiObject>, IComparable, IComparable<WawiObject>
    {
        /// <summary>
        /// WawiId
        /// </summary>
        public virtual long WawiId { get; set; }

        /// <summary>
        /// Copies only the id from another object; a null source sets the id to -1.
        /// </summary>
        public void Init(WawiObject wawiObject)
        {
            if (null != wawiObject)
            {
                this.WawiId = wawiObject.WawiId;
            }
            else
            {
                this.WawiId = -1;
            }
        }

        /// <summary>
        /// Ignores the runtime type, so a WawiShop and an object of another WawiObject subclass
        /// with the same WawiId compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            WawiObject o = obj as WawiObject;
            return null != o && this.GetHashCode() == o.GetHashCode();
        }

        public override int GetHashCode()
        {
            return (int)this.WawiId;
        }

        public virtual int CompareTo(Object obj)
        {
            return CompareTo(obj as WawiObject);
        }

        /// <summary>
        /// Orders by WawiId ascending; a null argument returns 1, so null sorts before every
        /// object.
        /// </summary>
        public int CompareTo(WawiObject other)
        {
            if (other != null)
            {
                if (this.WawiId < other.WawiId)
                {
                    return -1;
                }
                else if (this.WawiId > other.WawiId)
                {
                    return 1;
                }
            }
            else
            {
                return 1;
            }
            return 0;
        }

        public override string ToString()
        {
            // Example: a WawiShop with id 42 prints "WawiShop(42)".
            return String.Format("{0}({1})", this.GetType().Name, this.WawiId);
        }
    }

    [Serializable]
    public class WawiShop : WawiObject
    {
        public WawiShop()
            : this(-1, String.Empty)
        {
        }

        public WawiShop(string name)
            : this(-1, name)
        {
        }

        public WawiShop(long wawiId)
            : this(wawiId, String.Empty)
        {
        }

        public WawiShop(long wawiId, string name)
        {
            this.WawiId = wawiId;
            this.Name = name;
        }

        public string Name { get; set; }
    }
}
