using System.Reflection;
using System.Resources;
using Android.App;
using Android.Runtime;

[assembly: AssemblyTitle ("AppGruas.Android")]
[assembly: AssemblyDescription ("")]
[assembly: AssemblyConfiguration ("")]
[assembly: AssemblyCompany ("Example Software Co")]
[assembly: AssemblyProduct ("AppGruas.Android")]
[assembly: AssemblyCopyright ("Copyright © Example Software Co")]
[assembly: AssemblyTrademark ("Example Software Co")]
[assembly: AssemblyCulture ("")]

[assembly: ResourceDesigner ("AppGruas.Droid.Resource", IsApplication=true)]
