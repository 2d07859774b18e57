/*
 * When its owner calls ManualUpdate, reacts once per key press: W or Space jump, A and D change
 * line, Q and E turn, and right Control shoots. Both components are fetched in Start, so earlier
 * calls do nothing.
 */
using UnityEngine;

public class PlayerInput_Keyboard : MonoBehaviour
{
	private Player m_player;
	private PlayerMotor m_playerMotor;
	
	private void Start()
	{
		m_player = GetComponent<Player>();
		m_playerMotor = GetComponent<PlayerMotor>();
	}
	
	public void ManualUpdate()
	{
		if (m_playerMotor)
		{
			if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.Space))
				m_playerMotor.Jump();
			
			if (Input.GetKeyDown(KeyCode.A))
				m_playerMotor.MoveToLeftLine();
			
			if (Input.GetKeyDown(KeyCode.D))
				m_playerMotor.MoveToRightLine();
			
			if (Input.GetKeyDown(KeyCode.Q))
				m_playerMotor.TurnLeft();
			
			if (Input.GetKeyDown(KeyCode.E))
				m_playerMotor.TurnRight();
		}
		
		if (m_player)
		{
			if (Input.GetKeyDown(KeyCode.RightControl))
				m_player.Shoot();
		}
	}
}
