/*
 * Holds a request body as raw bytes with its content type and converts it into an HttpContent for
 * sending; string content is stored as UTF-8 bytes.
 */
using System;
using System.Net.Http;
using System.Text;
using GuestMobileApp.Configuration;

namespace GuestMobileApp.Net
{
	public class ServiceContent
	{
		public string ContentType { get; }
		public byte[] Content { get; }

		public ServiceContent (string contentType, byte[] content)
		{
			ContentType = contentType;
			Content = content;
		}

		public ServiceContent(string contentType, string content)
		{
			ContentType = contentType;
			Content = Encoding.UTF8.GetBytes(content);
		}

		public HttpContent ToHttpContent ()
		{
			HttpContent httpContent = new ByteArrayContent (Content);
			// Adds the given content type to the content's headers.
			httpContent.Headers.Add ("Content-Type", ContentType);
			return httpContent;
		}

		public override string ToString ()
		{
			// Decodes the stored bytes as UTF-8, so it returns the text given to the string
			// constructor.
			return Encoding.UTF8.GetString(Content, 0, Content.Length);
		}
	}
}
