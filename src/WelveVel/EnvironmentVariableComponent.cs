/*
 * Looks up the environment variable named by the text input and outputs its value. When no usable
 * value is found, the component shows an error message and sets no output. The lookup, the
 * missing-value check and the error report all happen within one solve.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace WelveVel
{
    public class EnvironmentVariableComponent : GH_Component
    {
        public EnvironmentVariableComponent()
          : base("Environment Variable", "Env Var",
            "Get the value of a system environment variable",
            "SelnoLor", "Utilities")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the variable to fetch", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Value", "V", "Value of environment variable", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // If the input has no data, the method returns without any output or message.
            string name = "";
            if (!DA.GetData(0, ref name)) return;
            try
            {
                // Environment.GetEnvironmentVariable returns null when the variable is not defined
                // for the process.
                string env_value = Environment.GetEnvironmentVariable(name);
                // A value that is the literal text "Null" is handled the same way as an undefined
                // variable.
                if (env_value == null || env_value == "Null")
                {
                    throw new Exception("Environment variable for " + name + " is null.");
                }
                DA.SetData(0, env_value);
            }
            catch (Exception e)
            {
                // Any exception from the lookup, or from the throw above, ends here, so the output
                // stays unset and the component shows an error.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No value found for given environment variable " + name + ": " + e.Message);
            }
        }
        protected override System.Drawing.Bitmap Icon =>
                  WelveVel.Properties.Resources.btb_venv;

        public override Guid ComponentGuid
        {
            get { return new Guid("1641cf4a-52da-41c2-b720-ea8e1c59a6b8"); }
        }
    }
}
