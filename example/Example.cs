// Does the host's part that Grasshopper does, and no more: loads the plug-in from WelveVel.gha,
// lists its components under their tabs and panels, or feeds one component's inputs, solves it and
// prints its outputs and runtime messages.
//   Example.exe                                   list the plug-in and its components
//   Example.exe "<component name>" Nick=value ... run one; Nick={1;0}value puts the item on that branch
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

public static class Example
{
    public static int Main(string[] args)
    {
        var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelveVel.gha"));
        var components = plugin.GetTypes()
            .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (GH_Component)Activator.CreateInstance(t))
            .ToList();

        if (args.Length == 0)
        {
            var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Console.WriteLine($"{info.Name}: {info.Description}");
            Console.WriteLine($"Author: {info.AuthorName} <{info.AuthorContact}>, icon {Size(info.Icon)}");
            foreach (var c in components.OrderBy(c => c.SubCategory).ThenBy(c => c.Name))
            {
                string hidden = c.Exposure == GH_Exposure.hidden ? ", hidden" : "";
                Console.WriteLine($"{c.Category} / {c.SubCategory}: {c.Name} ({c.NickName}){hidden}, icon {Size(c.Icon_24x24)}");
            }
            return 0;
        }

        var component = components.FirstOrDefault(c => c.Name == args[0]);
        if (component == null)
        {
            Console.Error.WriteLine($"No component is named '{args[0]}'.");
            return 1;
        }
        foreach (var arg in args.Skip(1))
        {
            // Split at the first '=' only: base64 values end in '='.
            int eq = arg.IndexOf('=');
            string nick = arg.Substring(0, eq), value = arg.Substring(eq + 1);
            var path = new GH_Path(0);
            var branch = Regex.Match(value, @"^\{(\d+(;\d+)*)\}");
            if (branch.Success)
            {
                path = new GH_Path(branch.Groups[1].Value.Split(';').Select(int.Parse).ToArray());
                value = value.Substring(branch.Length);
            }
            var input = component.Params.Input.First(p => p.NickName == nick);
            input.AddVolatileData(path, input.VolatileData.get_Branch(path)?.Count ?? 0, value);
        }

        component.ComputeData();
        foreach (var output in component.Params.Output)
            foreach (var path in output.VolatileData.Paths)
                foreach (var item in output.VolatileData.get_Branch(path))
                    Console.WriteLine($"{output.NickName}: {item}");
        foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
            foreach (var text in component.RuntimeMessages(level))
                Console.WriteLine($"{level}: {text}");
        return 0;
    }

    private static string Size(Bitmap icon) => icon == null ? "missing" : $"{icon.Width}x{icon.Height}";
}
