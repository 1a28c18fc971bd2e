/*
 * An exception that carries only a message and can be caught apart from other
 * InvalidOperationException cases.
 */
using System;

internal sealed class InvalidRouteException : InvalidOperationException
{
  internal InvalidRouteException(string message) : base(message)
  {
  }
}
