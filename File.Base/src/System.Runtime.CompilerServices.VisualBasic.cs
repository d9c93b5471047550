#pragma warning disable IDE0005

global using System;
global using System.Collections.Generic;
global using System.Collections;
global using System.Diagnostics;
global using System.IO;
global using System.Collections.Specialized;
global using System.ComponentModel;
global using System.Reflection;
global using System.Text;
global using System.Threading;

#pragma warning restore IDE0005
