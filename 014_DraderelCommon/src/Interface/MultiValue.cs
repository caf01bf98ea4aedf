/*
 * Reference-type counterpart of the layered holder: Final, User, Filter, the looked-up Attribut
 * value and the Wawi default are tried in that order, with null meaning a layer is unset.
 */
using System;

namespace Draderel.Common.Interface
{
	[Serializable]
	public class MultiValue<T> where T : class {
		readonly Func<T> lookUp;

		public MultiValue() : this(default(T), () => null) {
		}

		public MultiValue(T defaultValue) : this(defaultValue, () => null) {
		}

		public MultiValue(Func<T> lookUp) : this(default(T), lookUp) {
			this.lookUp = lookUp;
		}

		public MultiValue(T defaultValue, Func<T> lookUp) {
			this.lookUp = lookUp;	
			ValueWawi = defaultValue;
		}

		public ValueSource Source {
			get {
				// Tests the layers in the same order as Value, so Source names the layer that
				// supplied it.
				if ( ValueFinal == null ) {
					if ( ValueUser == null ) {
						if ( ValueFilter == null ) {
							if ( ValueAttribut == null ) {
								return ValueSource.Wawi;
							} else {
								return ValueSource.Attribut;
							}
						} else {
							return ValueSource.Filter;
						}
					} else {
						return ValueSource.User;
					}
				} else {
					return ValueSource.Final;
				}
			}
		}

		public T Value {
			get {
				// Still returns null when ValueWawi is null and every other layer is unset.
				return ValueFinal ?? ValueUser ?? ValueFilter ?? ValueAttribut ?? ValueWawi;
			}
		}

		public T ValueWawi { get; set; }
		/// <summary>
		/// Re-invokes the lookup on each read, once inside Source and once inside Value.
		/// </summary>
		public T ValueAttribut { get { return lookUp.Invoke(); } }
		public T ValueFilter { get; set; }
		public T ValueUser { get; set; }
		public T ValueFinal { get; set; }
	}
}
