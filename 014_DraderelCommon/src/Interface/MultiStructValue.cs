/*
 * Holds one struct value in five layers and resolves it by precedence: Final, User, Filter, the
 * looked-up Attribut value, then the Wawi default. Source names the winning layer.
 */
using System;

namespace Draderel.Common.Interface
{
	[Serializable]
	public class MultiStructValue<T> where T : struct {
		readonly Func<T?> lookUp;

		/// <summary>
		/// The default lookup returns null, so the Attribut layer stays empty.
		/// </summary>
		public MultiStructValue() : this(default(T), () => null) {
		}

		public MultiStructValue(T defaultValue) : this(defaultValue, () => null) {
		}

		public MultiStructValue(Func<T?> lookUp) : this(default(T), lookUp) {
			this.lookUp = lookUp;
		}

		public MultiStructValue(T defaultValue, Func<T?> lookUp) {
			this.lookUp = lookUp;	
			ValueWawi = defaultValue;
		}

		public ValueSource Source {
			get {
				if ( !(ValueFinal.HasValue) ) {
					if ( !(ValueUser.HasValue) ) {
						if ( !(ValueFilter.HasValue) ) {
							if ( !(ValueAttribut.HasValue) ) {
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
				// E.g. ValueWawi 5 with ValueFilter 7 and the rest unset gives 7, and Source
				// reports Filter.
				return ValueFinal ?? ValueUser ?? ValueFilter ?? ValueAttribut ?? ValueWawi;
			}
		}

		public T ValueWawi { get; set; }
		/// <summary>
		/// Calls the delegate on every read, so the result can change between reads; a null
		/// delegate throws here.
		/// </summary>
		public T? ValueAttribut { get { return lookUp.Invoke(); } }
		public T? ValueFilter { get; set; }
		public T? ValueUser { get; set; }
		public T? ValueFinal { get; set; }
	}
}
