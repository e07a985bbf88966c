// Stand-in for Xamarin.Android's Mono.Android (the Java.* bindings); not the real library. See README.md.
using System;

namespace Java.Lang
{
    public interface ICharSequence { }

    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        public Class Class { get { return new Class(GetType()); } }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class Class : Object
    {
        public Class(Type type) { Type = type; }
        public Type Type { get; private set; }
        /// <summary>
        /// This gives the .NET type's full name, where Android gives the name of the Java class
        /// behind the object.
        /// </summary>
        public string Name { get { return Type.FullName; } }
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() { return _value; }
    }
}

namespace Java.IO
{
    public class IOException : Exception { public IOException(string message) : base(message) { } }

    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) { Path = path; }
        internal string Path { get; private set; }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { }

    /// <summary>Marks the app's Resource class, as Xamarin's Resource.designer.cs does.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; private set; }
        public bool IsApplication { get; set; }
    }
}
