/*
 * Pairs any value with a string.
 */
using System;
using Utils;

namespace Utils;

public class ThingWithString<T>
{
    public T Thing { get; set; }
    public String String { get; set; }

    public ThingWithString(T thing, string @string)
    {
        Thing = thing;
        String = @string;
    }
}
