/*
 * Reads and writes ChatMapperProject objects as XML with XmlSerializer. Both loaders, the
 * text-asset one and the file-path one, go through CreateSafeReader, which sets up an
 * XmlTextReader that does not resolve external references. Save writes the project to a file in
 * UTF-16.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;


namespace PixelCrushers.DialogueSystem.ChatMapper {

    public static class ChatMapperTools {

		/// <summary>
		/// Loads a ChatMapperProject from a 'xml' text file.
		/// </summary>
		/// <param name='xmlFile'>
		/// Text asset that contains the serialized XML data.
		/// </param>
		/// <returns>
		/// A copy of the deserialized XML data.
		/// </returns>
		public static ChatMapperProject Load(TextAsset xmlFile)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ChatMapperProject));
			// The asset's text is read from memory through a StringReader; the result is null if
			// the root object is not a ChatMapperProject.
			return serializer.Deserialize(CreateSafeReader(new StringReader(xmlFile.text))) as ChatMapperProject;
		}

		/// <summary>
		/// Loads a ChatMapperProject from a 'xml' file.
		/// </summary>
		/// <param name='filename'>
		/// Filename of the 'xml' file to load.
		/// </param>
		/// <returns>
		/// A copy of the deserialized XML data.
		/// </returns>
		public static ChatMapperProject Load(string filename)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ChatMapperProject));
			using (StreamReader streamReader = new StreamReader(filename))
			using (XmlReader xmlReader = CreateSafeReader(streamReader))
			{
				return serializer.Deserialize(xmlReader) as ChatMapperProject;
			}
		}

		/// <summary>
		/// Saves a ChatMapperProject to an 'xml' file.
		/// </summary>
		/// <param name='chatMapperProject'>
		/// ChatMapperProject to serialize.
		/// </param>
		/// <param name='filename'>
		/// Filename of the 'xml' file to save.
		/// </param>
		public static void Save(ChatMapperProject chatMapperProject, string filename)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ChatMapperProject));
			// false overwrites any existing file; Encoding.Unicode writes UTF-16 little-endian
			// with a byte-order mark.
			StreamWriter writer = new StreamWriter(filename, false, Encoding.Unicode);
			serializer.Serialize(writer, chatMapperProject);
			// Closing flushes the buffered XML to disk; until then the file may be incomplete.
			writer.Close();
		}

		/// <summary>
		/// Wraps a text reader in an XML reader that does not resolve external entities.
		/// </summary>
		private static XmlReader CreateSafeReader(TextReader textReader)
		{
			XmlTextReader reader = new XmlTextReader(textReader);
			// Only significant whitespace nodes, such as those inside xml:space="preserve", reach
			// the serializer; whitespace used for indentation is dropped.
			reader.WhitespaceHandling = WhitespaceHandling.Significant;
			// Turns on attribute-value whitespace normalization and checks that character
			// references fall in the allowed range.
			reader.Normalization = true;
			// With no resolver, external DTDs and entities named in the document are not fetched.
			reader.XmlResolver = null;
			return reader;
		}

	}

}
