/*
 * Declares a callback type that receives one Exception and returns nothing.
 */
using System;

internal delegate void ExceptionHandler(Exception exception);
