global using System;
global using System.Collections.Generic;
global using System.Collections.ObjectModel;
global using System.Linq;
global using System.Threading.Tasks;
global using Xamarin.Forms;
global using Api = Bramenex.Api;
global using Core = ElteFen.Core;
global using Clinical = CyriLio;
