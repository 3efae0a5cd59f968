using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;


namespace AssemblyCSharp
{
	public class Import
	{
		private List<string> lines;

		/// <summary>
		/// Constructor de la clase Import
		/// </summary>
		/// <param name="updateEnglish">no se usa</param>
		public Import(bool updateEnglish = false)
		{
			lines = new List<string> ();
		}

		/// <summary>
		/// Método publico para llamar desde otra clase
		/// </summary>
		/// <param name="fileName">Nombre del fichero</param>
		/// <param name="database">Dirección de la database</param>
		public void ImportFromCSV<T> (string fileName, T database) where T : ScriptableObject
		{
			ReadCSV (fileName);
			CombineMultilineSourceLines (lines);

			if( database is DialogueDatabase ) {
				ImportFromCSV_DialogueDatabase (fileName, database as DialogueDatabase);
			} else if( database is LocalizedTextTable ) {
				ImportFromCSV_LocalizedTextTable (fileName, database as LocalizedTextTable);
			} else {
				Debug.Log ("La database no es ni DialogueDatabase ni LocalizedTextTable");
			}
		}

		/// <summary>
		/// Método privado para importar LocalizedTextTable
		/// </summary>
		/// <param name="filename">Dirección del fichero</param>
		/// <param name="database">Database</param>
		private void ImportFromCSV_LocalizedTextTable (string filename, LocalizedTextTable database)
		{
			if( lines.Count == 0 ){
				Debug.Log ("No se encontraron entradas en el csv");
				return;
			}
			//con este bucle añadimos los diferentes campos
			for(int i = 1; i < lines.Count; i++){
				//de cada linea separada obtenemos el array de parametros del csv
				string[] parameters = GetValues (lines [i] );

				//parametro del campo del CSV
				string key = parameters [0];

				//comprobamos si existe el campo, si existe completamos los valores que faltarian
				//en caso contrario añadimos el campo entero con sus respectivos valores
				//esto permite la escalabilidad de idiomas
				if( database.ContainsField(key) ){
					//Buscamos el campo por su id
					LocalizedTextTable.LocalizedTextField field = database.fields.Find(
						x => x.name == key
					);

					//comprobamos que el campo se encuenta correctamente
					//y agregamos todos los campos faltantes con su correspondiente valor
					//que seria el respectivo en el idioma del csv
					int pos = 0;
					if( field.values.Count < database.languages.Count ){
						for ( int j = field.values.Count; j < database.languages.Count; j++) {
							field.values.Add (string.Empty);
						}
					}
					try{
					pos = database.languages.IndexOf ("en");
					field.values [pos] = UnwrapValue (parameters [1]);
					pos = database.languages.IndexOf ("es");
					field.values [pos] = UnwrapValue (parameters[2]);
					pos = database.languages.IndexOf ("fr");
					field.values [pos] = UnwrapValue (parameters [3]);
					pos = database.languages.IndexOf ("de");
					field.values [pos] = UnwrapValue (parameters [4]);
					pos = database.languages.IndexOf ("ru");
					field.values [pos] = UnwrapValue (parameters [5]);
					pos = database.languages.IndexOf ("pt-BR");
					field.values [pos] = UnwrapValue (parameters [6]);
					pos = database.languages.IndexOf ("ja");
					field.values [pos] = UnwrapValue (parameters [7]);
					pos = database.languages.IndexOf ("ko");
					field.values [pos] = UnwrapValue (parameters [8]);
					pos = database.languages.IndexOf ("zh-CN");
					field.values [pos] = UnwrapValue (parameters [9]);
					pos = database.languages.IndexOf ("zh-TW");
					field.values [pos] = UnwrapValue (parameters [10]);
					} catch {
						Debug.LogError ("Error Import: no se pudo actualizar el campo " + key + " (index: " + pos + ")");
					}
				} else {
					//en caso de no existir el campo realizaremos el insert del campo
					//con sus respectivos valores actuales segun el idioma
					int index = -1;
					LocalizedTextTable.LocalizedTextField field = new LocalizedTextTable.LocalizedTextField ();
					string[] values = new string[database.languages.Count];
					field.name = key;
					try{
						index = database.languages.IndexOf ("en");
						values [index] = UnwrapValue (parameters [1]);
						index = database.languages.IndexOf ("es");
						values [index] = UnwrapValue (parameters [2]);
						index = database.languages.IndexOf ("fr");
						values [index] = UnwrapValue (parameters [3]);
						index = database.languages.IndexOf ("de");
						values [index] = UnwrapValue (parameters [4]);
						index = database.languages.IndexOf ("ru");
						values [index] = UnwrapValue (parameters [5]);
						index = database.languages.IndexOf ("pt-BR");
						values [index] = UnwrapValue (parameters [6]);
						index = database.languages.IndexOf ("ja");
						values [index] = UnwrapValue (parameters [7]);
						index = database.languages.IndexOf ("ko");
						values [index] = UnwrapValue (parameters [8]);
						index = database.languages.IndexOf ("zh-CN");
						values [index] = UnwrapValue (parameters [9]);
						index = database.languages.IndexOf ("zh-TW");
						values [index] = UnwrapValue (parameters [10]);
						field.values = new List<string> (values);
						database.fields.Add (field);
					} catch {
						Debug.LogError ("Error Import: IndexOutOfRangeException -> el index: " + index + " no se encuentra");
					}
				}
			}
		}

		/// <summary>
		/// Método privado para importar DialogueDatabase
		/// </summary>
		/// <param name="filename">Dirección del fichero</param>
		/// <param name="database">Database</param>
		private void ImportFromCSV_DialogueDatabase (string filename, DialogueDatabase database)
		{
			if( lines.Count == 0) {
				Debug.Log ("No se encontraron entradas en el csv");
				return;
			}
			//con este bucle añadimos los diferentes campos
			for (int i = 2; i < lines.Count; i++) {
				//de cada linea separada obtenemos el array de parametros del csv
				string[] parameters = GetValues (lines [i]);

				//parametro del campo del CSV
				//el primer parametro en numerico del campo
				//el segundo el orden dentro de la conversacion, funciona comoo una posicion de array

				string[] conversationNodeSplitted = parameters [0].Split ('_');
				int conversationNP = 0;
				int numpralPos = 0;

				try{
					conversationNP = int.Parse (conversationNodeSplitted [0]);
					numpralPos = int.Parse (conversationNodeSplitted [1]);
				} catch (Exception){
					Debug.LogError ("Int.Parse Error: El id " + parameters [0] + " no tiene el formato correcto.");
					continue;
				}

				Conversation dialogueConversation = database.GetConversation (conversationNP);

				if (dialogueConversation == null) {
					Debug.LogWarningFormat ("Import.ImportFromCSV_DialogueDatabase: No existe una conversacion con id: " + conversationNP);
					continue;
				}

				DialogueEntry dialogueEntry = dialogueConversation.GetDialogueEntry (numpralPos);

				if (dialogueEntry == null) {
					Debug.LogWarningFormat ("Import.ImportFromCSV_DialogueDatabase: No existe el nodo con id: " + numpralPos + " en Conversation[" + conversationNP + "]");
					continue;
				}

				if (parameters.Length < 21) {
					Debug.LogError ("Error al importar en la conversacion " + conversationNP + " del nodo " + numpralPos + ": columnas insuficientes");
					continue;
				}

				try{
					//Dialogue Text for English
					dialogueEntry.fields.Find(
						x => x.title == "Dialogue Text"
					).value = UnwrapValue(parameters [1]);

					//Dialogue Text for Spanish
					dialogueEntry.fields.Find(
						x => x.title == "es"
					).value = UnwrapValue(parameters [2]);

					//Dialogue Text for French
					dialogueEntry.fields.Find(
						x => x.title == "fr"
					).value = UnwrapValue(parameters [3]);

					//Dialogue Text for German
					dialogueEntry.fields.Find(
						x => x.title == "de"
					).value = UnwrapValue(parameters [4]);

					//Dialogue Text for Russian
					dialogueEntry.fields.Find(
						x => x.title == "ru"
					).value = UnwrapValue(parameters [5]);

					//Dialogue Text for Brazilian Portuguese
					dialogueEntry.fields.Find(
						x => x.title == "pt-BR"
					).value = UnwrapValue(parameters [6]);

					//Dialogue Text for Japanese
					dialogueEntry.fields.Find(
						x => x.title == "ja"
					).value = UnwrapValue(parameters [7]);

					//Dialogue Text for Korean
					dialogueEntry.fields.Find(
						x => x.title == "ko"
					).value = UnwrapValue(parameters [8]);

					//Dialogue Text for Chinese Simplified
					dialogueEntry.fields.Find(
						x => x.title == "zh-CN"
					).value = UnwrapValue(parameters [9]);

					//Dialogue Text for Chinese Traditional
					dialogueEntry.fields.Find(
						x => x.title == "zh-TW"
					).value = UnwrapValue(parameters [10]);

					//Menu Text for English
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text"
					).value = UnwrapValue(parameters [11]);

					//Menu Text for Spanish
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text es"
					).value = UnwrapValue(parameters [12]);

					//Menu Text for French
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text fr"
					).value = UnwrapValue(parameters [13]);

					//Menu Text for German
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text de"
					).value = UnwrapValue(parameters [14]);

					//Menu Text for Russian
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text ru"
					).value = UnwrapValue(parameters [15]);

					//Menu Text for Brazilian Portuguese
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text pt-BR"
					).value = UnwrapValue(parameters [16]);

					//Menu Text for Japanese
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text ja"
					).value = UnwrapValue(parameters [17]);

					//Menu Text for Korean
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text ko"
					).value = UnwrapValue(parameters [18]);

					//Menu Text for Chinese Simplified
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text zh-CN"
					).value = UnwrapValue(parameters [19]);

					//Menu Text for Chinese Traditional
					dialogueEntry.fields.Find(
						x => x.title == "Menu Text zh-TW"
					).value = UnwrapValue(parameters [20]);
				} catch( NullReferenceException ){
					Debug.LogError ("Error al importar en la conversacion " + conversationNP +" del nodo " + numpralPos);
				}
			}
		}

		/// <summary>
		/// Optimiza la obtencion de parametros
		/// partiendo desde una regex
		/// </summary>
		/// <returns>Un array de parametros</returns>
		/// <param name="line">Una linea</param>
		private string[] GetValues (String line)
		{
			var reg = new Regex (@"(?:^|,)(""(?:[^""]+|"""")*""|[^,]*)");
			var arrs = new List<string>();

			foreach (Match mat in reg.Matches(line))
				arrs.Add(mat.Value.TrimStart(','));

			return arrs.ToArray ();
		}

		/// <summary>
		/// Lee el CSV.
		/// </summary>
		/// <param name="filename">filename, dirección del fichero csv</param>
		private void ReadCSV(string filename){
			StreamReader inp_stm = new StreamReader(filename, new UTF8Encoding(true));

			while(inp_stm.Peek() >= 0){
				lines.Add(inp_stm.ReadLine().TrimEnd());
			}
			inp_stm.Close();
		}

		/// <summary>
		/// Une las lineas del csv cuyo valor entre comillas continua en la linea siguiente
		/// </summary>
		/// <param name="sourceLines">Source lines, el array de lineas del csv</param>
		private void CombineMultilineSourceLines(List<string> sourceLines) {
			int i = 0;
			int recovery = 0;
			int maxCycles = 999999;

			while( i < sourceLines.Count && recovery < maxCycles ) {
				recovery++;

				string s = sourceLines[i];
				if( s == null){
					sourceLines.RemoveAt(i);
					continue;
				}
				bool check = true;
				char prev = '\0';

				for( int j = 0; j < s.Length; j++ ) {
					char ch = s[j];
					bool isEscapedDoubleQuote = ch == '\"' && prev != '\\';
					if( isEscapedDoubleQuote ) check = !check;
					prev = ch;
				}

				if( check || i + 1 >= sourceLines.Count ) {
					if( check == false ) sourceLines[i] += '\"';
					++i;
					continue;
				}

				sourceLines[i] += "\\n" + sourceLines[i + 1];
				sourceLines.RemoveAt(i + 1);
			}
		}

		/// <summary>
		/// Limpia entradas del csv para poder guardarlo en la database
		/// </summary>
		private string UnwrapValue(string s)
		{
			string retVal = s.Replace(@"\n", "\n").Replace(@"\r", "\r");
			if (retVal.StartsWith("\"") && retVal.EndsWith("\""))
			{
				retVal = retVal.Substring(1, retVal.Length - 2).Replace("\"\"", "\"");
			}
			return retVal;
		}
	}
}
