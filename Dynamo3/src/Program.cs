/*
 * Starts the application by running a new DynamoForm under Application2's message loop.
 */
using OpenNETCF.Windows.Forms;

namespace Dynamo3
{
	public class Program
	{
		static void Main()
		{
			Application2.Run(new DynamoForm());
		}
	}
}
