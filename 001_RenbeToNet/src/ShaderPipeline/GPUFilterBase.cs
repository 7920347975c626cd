/*
 * Base for a single-pass GPU filter: it holds shader source text, compiles it on first use and
 * draws the source texture into the target through it. A per-instance lock serializes Run,
 * SetParameter and Dispose. After Dispose, SetParameter does nothing and Run returns false.
 * Subclasses override Update to push their scalars; Run calls it after the shader and source
 * texture are bound and before drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using BRARERIX.Graphics;

namespace RenbeTo.Net.ShaderPipeline
{
	class GPUFilterBase : GPUFilter, IDisposable
	{
		#region Privates

		private string _filename;
		private Dictionary<string, PropertyInfo> _parameters = new Dictionary<string, PropertyInfo>();
		private object _lock = new object();
		private volatile bool _disposed;

		#endregion Privates

		#region Constructor
		/// <summary>
		/// Use only when the filter does not use values from the filters list, but make them standalone filters instead.
		/// </summary>
		public GPUFilterBase(byte[] source, ColorFormat inType, ColorFormat outType)
		{
			// The decoded source text serves both as the Name and as what Load compiles.
			_filename = Encoding.Default.GetString(source);
			this.Name = _filename;
			this.InputType = inType;
			this.OutputType = outType;
			this.Enabled = true;

			// GetType returns the derived type, so properties declared by subclasses are recorded
			// by name here for SetParameter.
			foreach (PropertyInfo propertyInfo in GetType().GetProperties())
			{
				if (propertyInfo.GetCustomAttributes(typeof(GPUFilterParam), false) != null)
				{
					_parameters.Add(propertyInfo.Name, propertyInfo);
				}
			}
		}

		#endregion Constructor

		#region Properties

		public string Name { get; private set; }

		public ColorFormat InputType { get; private set; }

		public ColorFormat OutputType { get; private set; }

		public Shader Shader { get { return _shader; } }

		public virtual bool Enabled { get; set; }

		#endregion Properties

		#region API

		/// <summary>
		/// Throws when the name is not recorded or the property type is not exactly int. Otherwise
		/// it runs the property's setter, which in subclasses marks values for upload on the next
		/// Update.
		/// </summary>
		public void SetParameter(string name, int value)
		{
			if (_disposed)
				return;

			lock (_lock)
			{
				if (!_parameters.ContainsKey(name))
				{
					throw new Exception(string.Format("Parameter '{0}' is not available in shader '{1}'", name, this.Name));
				}

				PropertyInfo propertyInfo = _parameters[name];
				if (typeof(Int32) != propertyInfo.PropertyType)
				{
					throw new Exception(string.Format("type of property '{0}' does not match!", name));
				}
				propertyInfo.SetValue(this, value);
			}
		}

		/// <summary>
		/// Same rules as the int overload, but the property must be exactly float, so an int
		/// property cannot be set through this one.
		/// </summary>
		public void SetParameter(string name, float value)
		{
			if (_disposed)
				return;

			lock (_lock)
			{
				if (!_parameters.ContainsKey(name))
				{
					throw new Exception(string.Format("Parameter '{0}' is not available in shader '{1}'", name, this.Name));
				}

				PropertyInfo propertyInfo = _parameters[name];
				if (typeof(float) != propertyInfo.PropertyType)
				{
					throw new Exception(string.Format("type of property '{0}' does not match!", name));
				}
				propertyInfo.SetValue(this, value);
			}
		}

		public bool HasParamater(string name)
		{
			return _parameters.ContainsKey(name);
		}

		protected Shader _shader;

		/// <summary>
		/// Compiles once; later calls reuse _shader until Dispose clears it.
		/// </summary>
		public virtual void Load(Renderer renderer)
		{
			if (_shader == null)
			{
				_shader = renderer.CompileShader(_filename);
			}
		}

		public virtual bool Run(Renderer renderer, BRARERIX.Graphics.Texture2D src, BRARERIX.Graphics.Texture2D dst)
		{
			// The lock serializes rendering with SetParameter and Dispose on the same filter, so
			// the disposed check is made inside it.
			lock (_lock)
			{
				if (_disposed)
					return false;

				if (Enabled)
				{
					Load(renderer);
					renderer.SetTarget(dst);
					renderer.SetViewport(0, 0, dst.Size.Width, dst.Size.Height);
					renderer.SetShader(_shader);
					// Point sampling, so texels are read without blending.
					renderer.SetFilter(FilterMode.Point);

					_shader.setTexture("shaderTexture", src);

					Update();

					renderer.DrawTexture(src, 0.0f, 0.0f, 1.0f, 1.0f, 0.0f);
				}

				return Enabled;
			}
		}

		public virtual void Update()
		{
		}

		public void Dispose()
		{
			lock (_lock)
			{
				_disposed = true;
				if (_shader != null)
				{
					_shader.Dispose();
					_shader = null;
				}
			}
		}

		#endregion API
	}
}
