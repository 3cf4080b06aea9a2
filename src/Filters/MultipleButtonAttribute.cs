using System;
using System.Reflection;
using System.Web.Mvc;

namespace CyteTor.VALROVAN.LORRILIA.Filters
{
    /// <summary>
    /// Selects the action when the posted form holds a value named "Name:Argument" (the name of the pressed submit button).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class MultipleButtonAttribute : ActionNameSelectorAttribute
    {
        public string Name { get; set; }
        public string Argument { get; set; }

        public override bool IsValidName(ControllerContext controllerContext, string actionName, MethodInfo methodInfo)
        {
            return controllerContext.Controller.ValueProvider.GetValue(Name + ":" + Argument) != null;
        }
    }
}
