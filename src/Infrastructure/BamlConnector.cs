using System.Reflection;
using System.Windows;

namespace AlnoNor.Infrastructure;

/// <summary>
/// Does for a class with a hand-written InitializeComponent what the code generated from its
/// markup would do: loads the compiled markup into the object and sets the fields that the
/// markup's connection ids stand for.
/// </summary>
public static class BamlConnector
{
    /// <summary>
    /// Loads the compiled markup at a component URI such as "/AlnoNor;component/app.xaml" into
    /// the existing object. While loading, WPF calls the object's IComponentConnector.Connect for
    /// each element with a connection id, and templates call its IStyleConnector.Connect for each
    /// element they create with one.
    /// </summary>
    public static void Load(object component, string resourceUri)
    {
        Application.LoadComponent(component, new Uri(resourceUri, UriKind.Relative));
    }

    /// <summary>
    /// Sets the instance field named names[connectionId] on owner to target. An id with no name
    /// (a null entry, or one outside the array) belongs to a template element and sets nothing.
    /// A name with no such field throws, as the markup and the class no longer match.
    /// </summary>
    public static void Assign(object owner, int connectionId, object target, string?[] names)
    {
        if (connectionId < 0 || connectionId >= names.Length || names[connectionId] is not string name)
        {
            return;
        }

        FieldInfo field = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?? throw new MissingFieldException(owner.GetType().FullName, name);
        field.SetValue(owner, target);
    }
}
