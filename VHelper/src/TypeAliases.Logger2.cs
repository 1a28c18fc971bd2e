// The corridor analysis window logs through Logger2.Log.Warn/Error(exception, message): the
// program's NLog logger, AppUtilities.Log, under another class name.
global using Logger2 = AppUtilities;
