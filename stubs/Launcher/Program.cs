// Stand-in for the phone's launcher: finds the activity marked MainLauncher = true in the app
// installed beside it and starts it with no saved state, as tapping the app's icon does. It ends
// when the activity does.
using System.Reflection;
using Android.App;

// A phone gives every app a documents folder, where the app keeps its files.
Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));

Type mainLauncher = Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
    .Select(AssemblyNameOrNull)
    .Where(name => name != null)
    .Select(Assembly.Load)
    .Where(assembly => assembly.GetReferencedAssemblies().Any(reference => reference.Name == "Mono.Android"))
    .SelectMany(assembly => assembly.GetTypes())
    .Single(type => typeof(Activity).IsAssignableFrom(type) && type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

var activity = (Activity)Activator.CreateInstance(mainLauncher);
typeof(Activity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(activity, new object[] { null });

static AssemblyName AssemblyNameOrNull(string path)
{
    try
    {
        return AssemblyName.GetAssemblyName(path);
    }
    catch (BadImageFormatException)
    {
        return null;
    }
}
