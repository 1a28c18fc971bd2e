/*
 * The arguments of a change to the open document (MainWindow2.OnDocumentChanged): the change itself
 * carries no data; the handler only queues the browser reset.
 */
using System;

internal sealed class DocumentChangedArgs : EventArgs
{
}
