namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants {
/// <summary>
/// Struct containing constant strings to indicate windows message event names.
/// </summary>
/// <remarks>
/// The terminology that is used in the description and naming of classes, methods and
/// variables in this documentation is derived from the terminology used in the
/// X-Window system. In the X-Windows system component drawn within a window is a widget.
/// This terminology is used for a complete user interface object.  Many widgets used
/// are free components integrated into Borland Delphi/Borland C++Builder.
/// </remarks>
public struct EventNames {

 /// <summary>
 /// Occurs when a mouse button is depressed while the pointer is over the widget.
 /// </summary>
 public const string MouseDown = "MouseDown";

 /// <summary>
 /// Occurs when a mouse button is released while the pointer is over the widget.
 /// </summary>
 public const string MouseUp = "MouseUp";

 /// <summary>
 /// Occurs when the mouse button is Pressed and then released while the pointer is over
 /// the widget.
 /// </summary>
 public const string Click = "Click";

 /// <summary>
 /// Occurs when the mouse button is pressed and released twice in rapid succession
 /// while the pointer is over the widget.
 /// </summary>
 public const string DoubleClick = "DoubleClick";

 /// <summary>
 /// Occurs when an object is dragged over a widget.
 /// </summary>
 public const string DragOver = "DragOver";

 /// <summary>
 /// Occurs when a drag has entered the widget.
 /// </summary>
 public const string DragEnter = "DragEnter";

 /// <summary>
 /// Occurs when a drag occurs, that is, at the end of a drag when the widget needs to
 /// accept the item being dragged.
 /// </summary>
 public const string DragLeave = "DragLeave";

 /// <summary>
 /// Occurs when a drag and drop operation has occurred.
 /// </summary>
 public const string DragDrop = "DragDrop";

 /// <summary>
 /// Occurs when the mouse cursor moves into a widget.
 /// </summary>
 public const string MouseEnter = "MouseEnter";

 /// <summary>
 /// Occurs when the mouse cursor moves outside a widget.
 /// </summary>
 public const string MouseLeave = "MouseLeave";

 /// <summary>
 /// Occurs when the mouse cursor has hovered inside the window for a duration of the
 /// Presentation Services mouse hover interval that occurs while the mouse is over the
 /// widget.
 /// </summary>
 public const string MouseHover = "MouseHover";

 /// <summary>
 /// Occurs when the mouse wheel moves while the pointer is over a widget.
 /// </summary>
 public const string MouseWheel = "MouseWheel";

 /// <summary>
 /// Occurs when the mouse cursor moves within a widget.
 /// </summary>
 public const string MouseMove = "MouseMove";

 /// <summary>
 /// Occurs when a key is depressed while typing in a widget.
 /// </summary>
 public const string KeyDown = "KeyDown";

 /// <summary>
 /// Occurs when a key is released while typing in a widget.
 /// </summary>
 public const string KeyUp = "KeyUp";

 /// <summary>
 /// Occurs when keys used in typing generate a String while typing in a widget.
 /// </summary>
 public const string KeyPress = "KeyPress";

}
}
