// TEMPORARY (closure branch only): empty declarations so the model closure reaches the body stage.
// Each one is replaced by its real class; this file never lands on main.
using System.Collections.Generic;
