/*
 * Support code for the Visual Basic My namespace. It hands out one lazily created Computer,
 * Application, User, Forms and WebServices object per thread. MyForms gives default instances of
 * Form1 and ProxyAuth: a disposed form is recreated on the next read, creating a form from inside
 * its own construction is refused, and the setters accept only null, which disposes the form.
 */
namespace HDM330Downloader.My
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.ApplicationServices;
    using Microsoft.VisualBasic.CompilerServices;

    [StandardModule, Microsoft.VisualBasic.HideModuleName, GeneratedCode("MyTemplate", "11.0.0.0")]
    internal sealed class MyProject
    {
        /// <summary>
        /// Each property read goes through a provider whose instance is per thread, so code on
        /// different threads receives different objects.
        /// </summary>
        private static readonly ThreadSafeObjectProvider<MyComputer> m_ComputerObjectProvider = new ThreadSafeObjectProvider<MyComputer>();
        private static readonly ThreadSafeObjectProvider<MyApplication> m_AppObjectProvider = new ThreadSafeObjectProvider<MyApplication>();
        private static readonly ThreadSafeObjectProvider<User> m_UserObjectProvider = new ThreadSafeObjectProvider<User>();
        private static ThreadSafeObjectProvider<MyForms> m_MyFormsObjectProvider = new ThreadSafeObjectProvider<MyForms>();
        private static readonly ThreadSafeObjectProvider<MyWebServices> m_MyWebServicesObjectProvider = new ThreadSafeObjectProvider<MyWebServices>();

        [HelpKeyword("My.Computer")]
        internal static MyComputer Computer
        {
            [DebuggerHidden]
            get { return  m_ComputerObjectProvider.GetInstance; }
        }

        [HelpKeyword("My.Application")]
        internal static MyApplication Application
        {
            [DebuggerHidden]
            get { return  m_AppObjectProvider.GetInstance; }
        }

        [HelpKeyword("My.User")]
        internal static User User
        {
            [DebuggerHidden]
            get { return m_UserObjectProvider.GetInstance; }
        }

        [HelpKeyword("My.Forms")]
        internal static MyForms Forms
        {
            [DebuggerHidden]
            get { return m_MyFormsObjectProvider.GetInstance; }
        }

        [HelpKeyword("My.WebServices")]
        internal static MyWebServices WebServices
        {
            [DebuggerHidden]
            get { return  m_MyWebServicesObjectProvider.GetInstance; }
        }

        [EditorBrowsable(EditorBrowsableState.Never), MyGroupCollection("System.Windows.Forms.Form", "Create__Instance__", "Dispose__Instance__", "My.MyProject.Forms")]
        internal sealed class MyForms
        {
            /// <summary>
            /// Per-thread set of form types currently being constructed. It lets Create__Instance__
            /// detect a form whose constructor reads its own default instance.
            /// </summary>
            [ThreadStatic]
            private static Hashtable m_FormBeingCreated;
            [EditorBrowsable(EditorBrowsableState.Never)]
            public HDM330Downloader.Form1 m_Form1;
            [EditorBrowsable(EditorBrowsableState.Never)]
            public HDM330Downloader.ProxyAuth m_ProxyAuth;

            [DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never)]
            public MyForms()
            {
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override bool Equals(object o)
            {
                return base.Equals(RuntimeHelpers.GetObjectValue(o));
            }

            /// <summary>
            /// Returns the cached form unless it is null or disposed, for example after Close.
            /// Otherwise the type is recorded and a new form is built with its parameterless
            /// constructor. If Form1's constructor read My.Forms.Form1, the nested call would find
            /// the type already recorded and throw InvalidOperationException instead of recursing.
            /// </summary>
            [DebuggerHidden]
            private static T Create__Instance__<T>(T Instance) where T: Form, new()
            {
                if (Instance != null && !Instance.IsDisposed)
                {
                    return Instance;
                }
                if (m_FormBeingCreated != null)
                {
                    if (m_FormBeingCreated.ContainsKey(typeof(T)))
                    {
                        throw new InvalidOperationException(Utils.GetResourceString("WinForms_RecursiveFormCreate", new string[0]));
                    }
                }
                else
                {
                    m_FormBeingCreated = new Hashtable();
                }
                m_FormBeingCreated.Add(typeof(T), null);
                try
                {
                    return Activator.CreateInstance<T>();
                }
                catch (TargetInvocationException exception) when (exception.InnerException != null)
                {
                    ProjectData.SetProjectError(exception);
                    throw new InvalidOperationException(Utils.GetResourceString("WinForms_SeeInnerException", new string[] { exception.InnerException.Message }), exception.InnerException);
                }
                finally
                {
                    // Removing the type even on failure lets a later read try the creation again.
                    m_FormBeingCreated.Remove(typeof(T));
                }
            }

            [DebuggerHidden]
            private void Dispose__Instance__<T>(ref T instance) where T: Form
            {
                // Disposes first and then clears the reference, so the next getter call builds a
                // fresh form.
                instance.Dispose();
                instance = default(T);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            internal new Type GetType()
            {
                return typeof(MyForms);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override string ToString()
            {
                return base.ToString();
            }

            public HDM330Downloader.Form1 Form1
            {
                get
                {
                    this.m_Form1 = Create__Instance__<HDM330Downloader.Form1>(this.m_Form1);
                    return this.m_Form1;
                }
                // Assigning the current instance does nothing and assigning null disposes the
                // form. Any other form throws ArgumentException.
                set
                {
                    if (value != this.m_Form1)
                    {
                        if (value != null)
                        {
                            throw new ArgumentException("Property can only be set to Nothing");
                        }
                        this.Dispose__Instance__<HDM330Downloader.Form1>(ref this.m_Form1);
                    }
                }
            }

            public HDM330Downloader.ProxyAuth ProxyAuth
            {
                get
                {
                    this.m_ProxyAuth = Create__Instance__<HDM330Downloader.ProxyAuth>(this.m_ProxyAuth);
                    return this.m_ProxyAuth;
                }
                // Same rule as Form1: only null is accepted, and it disposes the dialog.
                set
                {
                    if (value != this.m_ProxyAuth)
                    {
                        if (value != null)
                        {
                            throw new ArgumentException("Property can only be set to Nothing");
                        }
                        this.Dispose__Instance__<HDM330Downloader.ProxyAuth>(ref this.m_ProxyAuth);
                    }
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never), MyGroupCollection("System.Web.Services.Protocols.SoapHttpClientProtocol", "Create__Instance__", "Dispose__Instance__", "")]
        internal sealed class MyWebServices
        {
            [EditorBrowsable(EditorBrowsableState.Never), DebuggerHidden]
            public override bool Equals(object o)
            {
                return base.Equals(RuntimeHelpers.GetObjectValue(o));
            }

            [EditorBrowsable(EditorBrowsableState.Never), DebuggerHidden]
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            [DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never)]
            internal new Type GetType()
            {
                return typeof(MyWebServices);
            }

            [EditorBrowsable(EditorBrowsableState.Never), DebuggerHidden]
            public override string ToString()
            {
                return base.ToString();
            }

            [DebuggerHidden]
            private static T Create__Instance__<T>(T instance) where T: new()
            {
                if (instance != null)
                {
                    return instance;
                }
                return Activator.CreateInstance<T>();
            }

            [DebuggerHidden]
            private void Dispose__Instance__<T>(ref T instance)
            {
                instance = default(T);
            }

            [DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never)]
            public MyWebServices()
            {
            }
        }

        /// <summary>
        /// The ThreadStatic field exists once per closed type T on each thread, so every provider
        /// of the same T shares it within a thread. No locking is needed because threads never
        /// share the value. The first read on a thread creates the object with T's parameterless
        /// constructor.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), ComVisible(false)]
        internal sealed class ThreadSafeObjectProvider<T> where T : new()
        {
            [ThreadStatic]
            private static T m_ThreadStaticValue;

            internal T GetInstance
            {
                [DebuggerHidden]
                get
                {
                    if (m_ThreadStaticValue == null)
                    {
                        m_ThreadStaticValue = Activator.CreateInstance<T>();
                    }
                    return m_ThreadStaticValue;
                }
            }

            [DebuggerHidden, EditorBrowsable(EditorBrowsableState.Never)]
            public ThreadSafeObjectProvider()
            {
            }
        }
    }
}
