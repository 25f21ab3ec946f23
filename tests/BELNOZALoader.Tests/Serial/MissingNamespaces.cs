// src/VelveNix names two namespaces in usings that it takes nothing from and that net10.0 lacks.
// Declaring them lets that code build unchanged.
namespace System.Windows.Forms { }
namespace System.Resources.Tools { }
