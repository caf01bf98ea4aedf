using System;
using System.Collections.Generic;
using System.Linq;

namespace Draderel.Utils
{
	/// <summary>
	/// A value that may be missing: <see cref="Some{T}"/> holds one, <see cref="None{T}"/> holds none.
	/// </summary>
	public abstract class Option<T>
	{
		public static Option<T> Create(T value)
		{
			return value == null ? (Option<T>)new None<T>() : new Some<T>(value);
		}

		public static Option<T> First(IEnumerable<T> values)
		{
			return values == null ? new None<T>() : values.Select(Create).FirstOrDefault() ?? new None<T>();
		}

		public abstract T Get();

		public T GetOrDefault(T defaultValue)
		{
			return this is Some<T> ? Get() : defaultValue;
		}

		public Option<R> Map<R>(Func<T, R> mapping)
		{
			return this is Some<T> ? Option<R>.Create(mapping(Get())) : new None<R>();
		}

		public Option<R> Map<R>(Func<T, Option<R>> mapping)
		{
			return this is Some<T> ? mapping(Get()) ?? new None<R>() : new None<R>();
		}

		public List<R> Map<R>(Func<T, IEnumerable<R>> mapping)
		{
			return this is Some<T> ? (mapping(Get()) ?? new R[0]).ToList() : new List<R>();
		}

		/// <summary>Like Map, but an exception in the mapping gives None.</summary>
		public Option<R> CatchMap<R>(Func<T, R> mapping)
		{
			try
			{
				return Map(mapping);
			}
			catch (Exception)
			{
				return new None<R>();
			}
		}

		public Option<R> TryMap<R>(Func<T, R> mapping)
		{
			return CatchMap(mapping);
		}

		public Option<T> Apply(Action<T> action)
		{
			if (this is Some<T>) action(Get());
			return this;
		}

		/// <summary>Runs the action when there is no value.</summary>
		public Option<T> Handle(Action action)
		{
			if (this is None<T>) action();
			return this;
		}

		public override string ToString()
		{
			return this is Some<T> ? Convert.ToString(Get()) : "None";
		}
	}

	public sealed class Some<T> : Option<T>
	{
		private readonly T value;

		public Some(T value)
		{
			this.value = value;
		}

		public override T Get()
		{
			return value;
		}
	}

	public sealed class None<T> : Option<T>
	{
		public override T Get()
		{
			throw new InvalidOperationException("The option holds no value");
		}
	}

	public static class OptionExtension
	{
		public static bool HasContent(this Option<string> option)
		{
			return option.Map(text => text.HasContent()).GetOrDefault(false);
		}

		public static Option<int> ParseInt32(this Option<string> option)
		{
			return option.Map(text => int.TryParse(text.Trim(), out int number) ? new Some<int>(number) : (Option<int>)new None<int>());
		}

		/// <summary>The items of the array, none when the option is empty.</summary>
		public static IEnumerable<T> Unflatten<T>(this Option<T[]> option)
		{
			return option.GetOrDefault(new T[0]);
		}

		/// <summary>The values of the options that hold one.</summary>
		public static IEnumerable<T> Flatten<T>(this IEnumerable<Option<T>> options)
		{
			return options.OfType<Some<T>>().Select(o => o.Get());
		}

		/// <summary>Each value parsed as enum member name; a name that does not parse gives None.</summary>
		public static IEnumerable<Option<E>> ParseEnum<F, E>(this IEnumerable<F> values) where E : struct
		{
			return values.Select(v => Enum.TryParse(Convert.ToString(v), out E e) ? new Some<E>(e) : (Option<E>)new None<E>());
		}

		public static Option<T> FirstOption<T>(this IEnumerable<T> values)
		{
			return Option<T>.First(values);
		}

		public static Option<V> GetOption<K, V>(this IDictionary<K, V> dictionary, K key)
		{
			return dictionary != null && key != null && dictionary.TryGetValue(key, out V value) ? Option<V>.Create(value) : new None<V>();
		}
	}
}
