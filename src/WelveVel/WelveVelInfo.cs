/*
 * Grasshopper reads this plugin-level metadata from the GH_AssemblyInfo subclass to show, describe
 * and identify the assembly that holds these components.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace WelveVel
{
    public class WelveVelInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "SelnoLor GH Components";
            }
        }

        public override Bitmap Icon
        {
            get
            {
                return Properties.Resources.selnolor;
            }
        }

        public override string Description
        {
            get
            {
                return "A few components to make life easier at SelnoLor";
            }
        }

        public override Guid Id
        {
            get
            {
                // This GUID identifies the assembly itself; the components have their own GUIDs.
                return new Guid("4a23b0d2-d74b-4ae2-9cfb-72b367c7969b");
            }
        }

        public override string AuthorName
        {
            get
            {
                return "Sam Doe";
            }
        }

        public override string AuthorContact
        {
            get
            {
                return "sam@mail.example";
            }
        }
    }
}
