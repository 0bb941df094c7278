// A stand-in for the Unity engine: objects, game objects, components and the transform hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave }
    public enum PrimitiveType { Sphere, Cube }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }

    public class Object
    {
        string ownName;
        bool destroyed;
        public virtual string name { get => ownName; set => ownName = value; }
        public HideFlags hideFlags;

        /// <summary>A destroyed object counts as null, as in the engine.</summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object o)
        {
            if (o is not null)
            {
                o.destroyed = true;
            }
        }

        public static void DestroyImmediate(Object o) => Destroy(o);

        /// <summary>Copies the whole hierarchy of a game object, or of a component's object.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject g)
            {
                return (T)(Object)g.Copy(null, g.name + "(Clone)");
            }
            Component c = original as Component;
            GameObject copy = c.gameObject.Copy(null, c.gameObject.name + "(Clone)");
            return (T)(Object)copy.components[c.gameObject.components.IndexOf(c)];
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Host.objects.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;
        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour || c is Camera)
            {
                Host.behaviours.Add((Behaviour)c);
            }
            return c;
        }

        Component AddComponent(Type type)
        {
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(need.type) == null)
                {
                    AddComponent(need.type);
                }
            }
            Component c = Attach((Component)Activator.CreateInstance(type));
            if (c is MonoBehaviour b)
            {
                Host.Send(b, "Awake");
            }
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            g.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube)
            {
                g.AddComponent<BoxCollider>();
            }
            else
            {
                g.AddComponent<SphereCollider>();
            }
            return g;
        }

        /// <summary>The stand-in's own: a deep copy of this object, its components and children.</summary>
        internal GameObject Copy(Transform parent, string copyName)
        {
            GameObject g = new GameObject(copyName) { activeSelf = activeSelf };
            g.transform.SetParent(parent, false);
            g.transform.localPosition = transform.localPosition;
            g.transform.localRotation = transform.localRotation;
            g.transform.localScale = transform.localScale;
            for (int i = 1; i < components.Count; i++)
            {
                g.Attach(components[i].Clone());
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(g.transform, child.name);
            }
            return g;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent == null ? q : parent.TransformPoint(q);
        }

        Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parent == null ? p : parent.InverseTransformPoint(p);
            return Vector3.Divide(Quaternion.Inverse(localRotation) * (q - localPosition), localScale);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion q)
        {
            position = p;
            rotation = q;
        }

        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 at = position, size = lossyScale;
            Quaternion turn = rotation;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = at;
                rotation = turn;
                localScale = p == null ? size : Vector3.Divide(size, p.lossyScale);
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public sealed class SphereCollider : Collider { }

    /// <summary>Moves by plain translation; y = 0 stands in for the ground the scene would hold.</summary>
    public sealed class CharacterController : Collider
    {
        public void Move(Vector3 motion)
        {
            Vector3 p = transform.position + motion;
            p.y = Mathf.Max(0f, p.y);
            transform.position = p;
        }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, aspect = 16f / 9f;
        public Color backgroundColor;
    }

    public sealed class Mesh
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public int[] triangles = new int[0];

        public void RecalculateNormals()
        {
            normals = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 n = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public sealed class MeshRenderer : Renderer { }
}
